using System.Runtime.InteropServices;

namespace TorneLio.Euro50
{
    /// <summary>
    /// Trieda reprezentujúca fiškálnu pokladnicu Euro-50 Mini/Medi/Smart. Používa rovnaký textový
    /// protokol ako Euro-50 Cash; kapacity (PLU, DPT, dĺžka názvu) sa berú z CashOptions pre EuroF50Mini.
    /// </summary>
    [ComVisible(false)]
    public class Euro50Mini : Euro50Cash
    {
        public Euro50Mini(ConfigRegTelbetec config)
            : base(config)
        {
        }

        protected override CashType Model
        {
            get { return CashType.EuroF50Mini; }
        }
    }
}
