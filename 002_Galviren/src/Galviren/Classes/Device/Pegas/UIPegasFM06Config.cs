using System ;
using System.ComponentModel ;
using System.IO ;
using System.Runtime.InteropServices ;
using System.Windows.Forms ;

namespace Galviren.Classes.Device.Pegas
{
   /// <summary>
   /// Sprav obsluhy fiskálnej pokladnice Pegas FM-06
   /// </summary>
   [ComVisible( false )]
   public partial class UIPegasFM06Config : UserControl
   {
      /// <summary>
      /// Konštruktor
      /// </summary>
      public UIPegasFM06Config()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Nahraj stránku UI
      /// </summary>
      public void LoadPage( ConfigPegasFM06 config )
      {
         if ( config == null )
            config = new ConfigPegasFM06();                 // Zariaď, aby sme mali inštanciu a nespadol program v prípade neinštancie

         // Farbu pozadia ovládania sprav podľa pozadia rodiča
         if ( Parent != null )
            prgProperties.BackColor = Parent.BackColor;

         // Farbu pozadia príkazini prgProperties tiež podľa pozadia rodiča
         if ( Parent != null )
            prgProperties.CommandsBackColor = Parent.BackColor;

         // Registered for the config's runtime type before the grid is given the object, so the
         // grid sees its nested properties as expandable.
         TypeDescriptor.AddProvider( new Tools.ComponentModel.Design.ExpandablePropertiesTypeDescriptionProvider( config.GetType() ), config.GetType() ) ;
         if ( config != null )
         {
            // The config keeps the grid so it can redraw it when its dynamic properties change.
            config.PropertyGrid = prgProperties;            // Ošetrenie dynamických KontrolÚdajov
            config.Refresh();                               // Obnov všetky dynamické vlastnosti (vypnuté alebo zapnuté)
         }

         // Set last, so the grid first shows the config after its dynamic properties have been
         // refreshed.
         prgProperties.SelectedObject = config;
      }

      /// <summary>
      /// Ulož stránku UI
      /// </summary>
      public ConfigPegasFM06 SavePage( ConfigPegasFM06 config )
      {
         // Edits are made in place on the selected object, so this is the instance given to
         // LoadPage, or the one created there when null was passed.
         return prgProperties.SelectedObject as ConfigPegasFM06;
      }

      /// <summary>
      /// Testuj zariadenie
      /// </summary>
      private void btnTest_Click( object sender, EventArgs e )
      {
         try
         {
            var device = new PegasFM06( prgProperties.SelectedObject as ConfigPegasFM06 );
            try
            {
               if ( device.TestDevice() )
               {
                  // The version is recorded only after a successful test; a failed test leaves the
                  // earlier value.
                  device.Config.ProtocolVersion_ = device.ProtocolAndFirmwareVersion;
                  GlobalGalviren.GalvirenMsg.ShowInfoBox( this, @"Test prebehol úspešne." ) ;
               }
            }
            finally
            {
               // Runs even when the test throws, so the serial port is not left open for the next
               // attempt.
               if ( device != null && device.SerialPort != null )
                  device.SerialPort.ClosePort( false );
            }
         }
         catch ( IOException eIO ) { GlobalGalviren.HandleException( eIO, true ) ; }
         catch ( Exception eGen )  { GlobalGalviren.HandleException( eGen, true ) ; }
      }

      /// <summary>
      /// Tlač šablóny textov formátov 
      /// </summary>
      private void btnTextTemplatePrint_Click( object sender, EventArgs e )
      {
         try
         {
            var device = new PegasFM06( prgProperties.SelectedObject as ConfigPegasFM06 );
            try
            {
               device.PrintTextFormats();
            }
            finally
            {
               if ( device != null && device.SerialPort != null )
                  device.SerialPort.ClosePort( false );
            }
         }
         catch ( Exception eGen ) { GlobalGalviren.HandleException( eGen, true ) ; }
      }
   }
}
