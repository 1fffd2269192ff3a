/*
 * A WinForms user control that shows a cash printer configuration in a property grid and lets the
 * user test the printer from it. LoadPage must run first to bind a configuration to the grid.
 * SavePage, the test button and the template button all read the grid's SelectedObject back. Each
 * print action builds a CashPrinter for that object and closes it in a finally block. The static
 * GenerateTestText builds the test receipt as a list of formatted text items.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Tools.Windows.Forms;
using Tools.ComponentModel.Design;

namespace Galviren.Classes.Device.CashPrinter
{
    [ComVisible(false)]
    public class UICashPrinterConfig : UserControl
    {
        /// <summary>
        /// Owns toolTip1, so Dispose releases the tooltip through this container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button btnTest;
        private global::Tools.Windows.Forms.PropertyGrid prgProperties;
        private Button btnTextTemplatePrint;
        private ToolTip toolTip1;

        public UICashPrinterConfig()
        {
            // The controls are created here, so the resource texts below can only be set after
            // this call.
            InitializeComponent();

            btnTest.Text = Properties.Resources.Button_CommunicationTest;
            btnTextTemplatePrint.Text = Properties.Resources.Button_PrintTextFormats;
            toolTip1.SetToolTip(btnTextTemplatePrint, Properties.Resources.Button_PrintTextFormatsDesc);
        }

        public void LoadPage<T>(T config) where T : CashPrinterConfig
        {
            if (config == null) throw new NullReferenceException("config is null");

            // The back colour is copied only when a parent exists, so the grid matches its host
            // only if the control is parented before LoadPage.
            if (Parent != null) prgProperties.BackColor = Parent.BackColor;
            if (Parent != null) prgProperties.CommandsBackColor = Parent.BackColor;
            // The provider is registered for the runtime type of config, not for T, so derived
            // configurations get it too.
            TypeDescriptor.AddProvider(new ExpandablePropertiesTypeDescriptionProvider(config.GetType()), config.GetType());
            // The casts below throw InvalidCastException unless the configuration implements
            // IDynamicAttributeManager.
            if (config != null)
            {
                ((IDynamicAttributeManager)config).PropertyGrid = prgProperties;
                ((IDynamicAttributeManager)config).Refresh();
            }
            // The object is handed to the grid last, after its attribute manager has been wired to
            // the grid and refreshed.
            prgProperties.SelectedObject = config;
        }

        /// <summary>
        /// Validation runs when device is null, or when an active cash printer device holds a
        /// non-EET config, or when an active EET device holds an EET config; an inactive device
        /// returns the object unchecked.
        /// </summary>
        public T SavePage<T>(T config, Classes.Config.ConfigDevice device) where T : CashPrinterConfig
        {
            T actualConfig = prgProperties.SelectedObject as T;
            if (device == null || 
                device.Active && device.DeviceType == DeviceType.CashPrinter && !(actualConfig is EET.EETOnlineConfig) ||
                device.Active && device.DeviceType == DeviceType.EET && actualConfig is EET.EETOnlineConfig)
            {
                // A printer type left at NoSet is rejected with an informational MessageException.
                if (actualConfig.CashPrinterType == CashPrinterType.NoSet)
                {
                    throw new MessageException(Properties.Resources.NoPrinterTypePleaseSetIt, System.Diagnostics.TraceEventType.Information);
                }
                // A Windows printer needs a name; an empty or whitespace-only name counts as
                // missing.
                if(actualConfig.CommType == CashPrinterCommType.WindowsPrinter && string.IsNullOrWhiteSpace(actualConfig.PrinterName))
                {
                    throw new MessageException(Properties.Resources.NoPrinterNamePleaseSetIt, System.Diagnostics.TraceEventType.Information);
                }
            }
            return actualConfig;
        }

        void btnTest_Click(object sender, EventArgs e)
        {
            Button1Click();
        }

        public static System.Collections.Generic.List<TextItem> GenerateTestText(CashPrinterConfig config, int normalFontLineLength)
        {
            // nadpis
            var textHeaderAttribs = new FontAttribute()
            {
                Bold = true,
                Underline = true,
                DoubleHeight = true,
            };
            var textItems = new System.Collections.Generic.List<TextItem>()
            {
                new TextItem(Properties.Resources.CashPriinter_TextTest01, textHeaderAttribs),
                new TextItem(Properties.Resources.CashPriinter_TextTest02 + "\r\n\r\n", null),

                // nastavenia fontu a velkosti pisma
                new TextItem(Properties.Resources.CashPriinter_TextTest03, textHeaderAttribs),
                new TextItem(Properties.Resources.CashPriinter_TextTest04 + "\r\n\r\n\r\n", null),
				new TextItem(Properties.Resources.CashPriinter_TextTest05, textHeaderAttribs),
            };
            // These two sample lines always use opposite fonts. With a normal length of 48 and
            // FontALineLength 48, this line uses the standard font and the next uses the
            // alternative one. Any other FontALineLength swaps them.
            textItems.Add(new TextItem(Properties.Resources.CashPriinter_TextTest06, new FontAttribute() { AlternativeFontType = config.FontALineLength != normalFontLineLength }));
            textItems.Add(new TextItem(Properties.Resources.CashPriinter_TextTest07, new FontAttribute() { AlternativeFontType = config.FontALineLength == normalFontLineLength }));
            textItems.Add(new TextItem(Properties.Resources.CashPriinter_TextTest08, new FontAttribute() { Bold = true }));
            textItems.Add(new TextItem(Properties.Resources.CashPriinter_TextTest09, new FontAttribute() { DoubleHeight = true }));
            textItems.Add(new TextItem(Properties.Resources.CashPriinter_TextTest10, new FontAttribute() { DoubleWidth = true }));
            textItems.Add(new TextItem(Properties.Resources.CashPriinter_TextTest11, new FontAttribute() { Underline = true }));
            textItems.Add(new TextItem(Properties.Resources.CashPriinter_TextTest12, new FontAttribute() { AlternativeColor = true }));
            textItems.Add(new TextItem("\r\n" + Properties.Resources.CashPriinter_TextTest13 + "\r\n\r\n\r\n", null));

            textItems.Add(new TextItem(Properties.Resources.CashPriinter_TextTest14, textHeaderAttribs));

            // The caption is forced to the standard font, so only the ruler below changes font.
            textItems.Add(new TextItem(string.Format(Properties.Resources.CashPriinter_TextTest15, config.FontALineLength), new FontAttribute() { AlternativeFontType = false }));
            // A 60-character ruler, where each underscore marks a tenth column. It is printed in
            // the same font as the first sample line and marked SuppressStringSplit.
            textItems.Add(new TextItem("123456789_123456789_123456789_123456789_123456789_123456789_", new FontAttribute() { AlternativeFontType = config.FontALineLength != normalFontLineLength }) { SuppressStringSplit = true });

            textItems.Add(new TextItem(string.Format("\r\n" + Properties.Resources.CashPriinter_TextTest16, config.FontBLineLength), new FontAttribute() { AlternativeFontType = false }));
            // The second ruler uses the opposite font to the first, matching the FontB caption
            // above.
            textItems.Add(new TextItem("123456789_123456789_123456789_123456789_123456789_123456789_", new FontAttribute() { AlternativeFontType = config.FontALineLength == normalFontLineLength }) { SuppressStringSplit = true });
            textItems.Add(new TextItem("\r\n" + Properties.Resources.CashPriinter_TextTest17 + "\r\n\r\n\r\n", null));
            return textItems;
        }

        /// <summary>
        /// Button2Click has no handler of its own, so its errors are shown here.
        /// </summary>
        void btnTextTemplatePrint_Click(object sender, EventArgs e)
        {
            try
            {
                Button2Click();
            }
            catch (Exception ex)
            {
                GlobalGalviren.GalvirenMsg.ShowErrorBox(this, ex.Message);
            }
        }

        /// <summary>
        /// The success box appears only if PrintTestTexts returned without throwing.
        /// </summary>
        public virtual void Button1Click()
        {
            try
            {
                PrintTestTexts();
                GlobalGalviren.GalvirenMsg.ShowInfoBox(this, Galviren.Properties.Resources.CashPrinter_TestSuccess);
            }
            catch (Exception ex)
            {
                GlobalGalviren.GalvirenMsg.ShowErrorBox(this, ex.Message);
            }
        }

        public virtual void Button2Click()
        {
            PrintTemplateTexts();
        }

        public void PrintTestTexts()
        {
            var config = prgProperties.SelectedObject as CashPrinterConfig;
            var printer = new CashPrinter(config);
            try
            {
                // Text is printed only when TestDevice returns true; a false result becomes a
                // MessageException. Close runs on both paths.
                if (printer.TestDevice())
                {
                    // The line lengths come from the printer instance, not from the grid object
                    // directly.
                    var textItems = UICashPrinterConfig.GenerateTestText(printer.Config, printer.NormalFontLineLength);
                    printer.PrintFreeText(textItems);
                }
                else
                {
                    throw new MessageException(Galviren.Properties.Resources.DeviceStateTestFailed);
                }
            }
            finally
            {
                printer.Close();
            }
        }

        /// <summary>
        /// The result of TestDevice is discarded, so only an exception reveals a failure.
        /// </summary>
        public void PrinterOnlineTest()
        {
            var config = prgProperties.SelectedObject as CashPrinterConfig;
            var printer = new CashPrinter(config);
            try
            {
                printer.TestDevice();
            }
            finally
            {
                printer.Close();
            }
        }

        public void PrintTemplateTexts()
        {
            var config = prgProperties.SelectedObject as CashPrinterConfig;
            var printer = new CashPrinter(config);
            try
            {
                printer.PrintTextFormats();
            }
            finally
            {
                printer.Close();
            }
        }

        //
        // accessors
        //

        public System.Windows.Forms.PropertyGrid PropertyGrid { get { return prgProperties; } }

        /// <summary>
        /// Button1 is the communication test button and Button2 is the template print button.
        /// </summary>
        public System.Windows.Forms.Button Button1 { get { return btnTest; } }

        public System.Windows.Forms.Button Button2 { get { return btnTextTemplatePrint; } }

        protected override void Dispose(bool disposing)
        {
            // The buttons and the grid are child controls, and base.Dispose disposes those;
            // components covers the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Its button and tooltip texts are replaced with resource strings by the
        /// constructor.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnTest = new System.Windows.Forms.Button();
            this.prgProperties = new global::Tools.Windows.Forms.PropertyGrid();
            this.btnTextTemplatePrint = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.btnTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTest.Location = new System.Drawing.Point(5, 251);
            this.btnTest.Margin = new System.Windows.Forms.Padding(4);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(100, 28);
            this.btnTest.TabIndex = 3;
            this.btnTest.Text = "Test kom.";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // prgProperties
            // 
            this.prgProperties.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.prgProperties.CommandsBackColor = System.Drawing.SystemColors.Control;
            this.prgProperties.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.prgProperties.Location = new System.Drawing.Point(1, 2);
            this.prgProperties.Margin = new System.Windows.Forms.Padding(4);
            this.prgProperties.Name = "prgProperties";
            this.prgProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.prgProperties.Size = new System.Drawing.Size(348, 241);
            this.prgProperties.TabIndex = 2;
            // 
            // btnTextTemplatePrint
            // 
            this.btnTextTemplatePrint.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.btnTextTemplatePrint.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTextTemplatePrint.Location = new System.Drawing.Point(113, 251);
            this.btnTextTemplatePrint.Margin = new System.Windows.Forms.Padding(4);
            this.btnTextTemplatePrint.Name = "btnTextTemplatePrint";
            this.btnTextTemplatePrint.Size = new System.Drawing.Size(100, 28);
            this.btnTextTemplatePrint.TabIndex = 6;
            this.btnTextTemplatePrint.Text = "Tlač textov";
            this.toolTip1.SetToolTip(this.btnTextTemplatePrint, "Vytlačí predlohu textov pre konfiguráciu formátovania.");
            this.btnTextTemplatePrint.UseVisualStyleBackColor = true;
            this.btnTextTemplatePrint.Click += new System.EventHandler(this.btnTextTemplatePrint_Click);
            // 
            // UICashPrinterConfig
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnTextTemplatePrint);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.prgProperties);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UICashPrinterConfig";
            this.Size = new System.Drawing.Size(351, 281);
            this.ResumeLayout(false);
        }
    }
}
