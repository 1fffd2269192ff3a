/*
 * Picks one of seven online modes; Disabled is zero, so an unset setting is Disabled.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.EET
{
    [ComVisible(false)]
    public enum EETOnlineMode
    {

        [LocalizedDescription("EETOnlineModeDisabled")]
        [Browsable(true)]
        Disabled = 0,

        /// <summary>
        /// Test and Production are Browsable(false), so lists built from the attributes hide them.
        /// The visible choices are Disabled and the values 3 to 6, each of which pairs a test or
        /// production mode with a URL choice.
        /// </summary>
        [LocalizedDescription("EETOnlineModeTest")]
        [Browsable(false)]
        Test = 1,

        [LocalizedDescription("EETOnlineModeProduction")]
        [Browsable(false)]
        Production = 2,

        [LocalizedDescription("EETOnlineModeTestProductionURL")]
        [Browsable(true)]
        Test_ProductionURL = 3,

        [LocalizedDescription("EETOnlineModeProductionProductionURL")]
        [Browsable(true)]
        Production_ProductionURL = 4,

        [LocalizedDescription("EETOnlineModeTestPlaygroundURL")]
        [Browsable(true)]
        Test_PlaygroundURL = 5,

        [LocalizedDescription("EETOnlineModeProductionPlaygroundURL")]
        [Browsable(true)]
        Production_PlaygroundURL = 6
    }
}
