/*
 * Holds one command of a bill or command file and converts it to and from a "prikaz" XML element.
 * FromXml reads the attributes through the Bill helpers, takes the command text from the element's
 * direct text nodes, and adds EET, payment and display data from child elements. ToXml writes the
 * same shape back and leaves out attributes that equal the defaults FromXml assumes. The Command
 * is resolved from the text by Parse when CommandText is assigned while Command is still None.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Galviren.Classes;
using Galviren.Classes.ProcessingData;

namespace Galviren
{
    /// <summary>
    /// One command of a bill or command file. CommandText is the raw text of the command, e.g.
    /// "UZAVIERKA_Z", "NASTAV_CAS;31.01.2020 10:00" or "TLAC_DOKLADU_1_2020-01-31_15"; the Command is
    /// resolved from its leading token when not set.
    /// </summary>
    [ComVisible(false)]
    public class CommandDef
    {
        public Command command;
        public FileInfo commandFile;
        string commandText;

        /// <summary>
        /// A command other than None passed here stops any later CommandText assignment from
        /// parsing the text.
        /// </summary>
        public CommandDef(bool answer, Command command, int displayPosition, string displayText, bool beforeSale)
        {
            Answer = answer;
            this.command = command;
            DisplayPosition = displayPosition;
            DisplayText = displayText;
            BeforeSale = beforeSale;
        }

        public Command Command
        {
            get { return command; }
            set { command = value; }
        }

        public string CommandText
        {
            get { return commandText; }
            set
            {
                commandText = value;
                // Parsing happens only while the command is None, so once a text has resolved a
                // command, assigning a different text later does not change it.
                if (command == Command.None) command = Parse(value);
            }
        }

        /// <summary>
        /// True: the command's answer is returned; false: it only runs.
        /// </summary>
        public bool Answer { get; set; }
        public bool BeforeSale { get; set; }
        public string DisplayText { get; set; }
        public int DisplayPosition { get; set; }
        public decimal DecValue { get; set; }
        public MediumOfPayment? MediumOfPayment { get; set; }
        public DisplayData DisplayData { get; set; }
        public EETData EETData { get; set; }
        public PayData PayData { get; set; }

        /// <summary>
        /// Text token of a command ("" for None), as ServerManager.GetCmdTextS gives it.
        /// </summary>
        public static string GetToken(Command cmd)
        {
            // A null token becomes "", which Parse skips through its length check and ToXml writes
            // as empty element text.
            return ServerManager.GetCmdTextS(cmd) ?? "";
        }

        /// <summary>
        /// The command whose token begins the text (longest token wins, it must be followed by the
        /// end or a non-alphanumeric character, so "KONTROLA_STAVU2" is not "KONTROLA_STAVU").
        /// </summary>
        public static Command Parse(string text)
        {
            // Whitespace-only text passes this check, trims to "", matches no token, and
            // FirstOrDefault then returns the enum's zero value.
            if (string.IsNullOrEmpty(text)) return Command.None;
            // Trimming and upper-casing let "  uzavierka_z" match the same token as "UZAVIERKA_Z".
            string t = text.Trim().ToUpperInvariant();
            // '_' is neither letter nor digit, so it counts as a boundary: if both "A" and "A_B"
            // were tokens, "A_B;1" would match both and the longer "A_B" is taken.
            return Enum.GetValues(typeof(Command)).Cast<Command>()
                .Select(c => new { c, token = GetToken(c) })
                .Where(x => x.token.Length > 0 && t.StartsWith(x.token) && (t.Length == x.token.Length || !char.IsLetterOrDigit(t[x.token.Length])))
                .OrderByDescending(x => x.token.Length)
                .Select(x => x.c).FirstOrDefault();
        }

        internal static CommandDef FromXml(XElement e, FileInfo file)
        {
            // Command.None is passed so that the CommandText assignment in the initializer parses
            // the command; missing attributes default to Answer true, position 1 and BeforeSale
            // false.
            var cmd = new CommandDef(Bill.Bool(e, "odpoved") ?? true, Command.None, Bill.Int(e, "pozicia") ?? 1, Bill.Val(e, "text"), Bill.Bool(e, "predPredajom") ?? false)
            {
                commandFile = file,
                CommandText = string.Concat(e.Nodes().OfType<XText>().Select(x => x.Value)).Trim(),
                DecValue = Bill.Dec(e, "suma") ?? 0,
                MediumOfPayment = Bill.MediumFromTag(Bill.Val(e, "platidlo"))
            };
            XElement x2 = e.Element("eetData");
            if (x2 != null) cmd.EETData = EETData.Get(x2);
            x2 = e.Element("payData");
            if (x2 != null) cmd.PayData = PayData.Get(x2);
            x2 = e.Element("displayPolozka");
            if (x2 != null)
            {
                // Quantity defaults to 1 and price to 0; without "spolu" the item total is
                // quantity times price, e.g. mnozstvo 2 and cena 1.50 give 3.00.
                decimal q = Bill.Dec(x2, "mnozstvo") ?? 1, p = Bill.Dec(x2, "cena") ?? 0;
                cmd.DisplayData = new DisplayData { DisplaySaleItem = new DisplaySaleItem { Name = Bill.Val(x2, "nazov") ?? "", Code = Bill.Val(x2, "kod"), Quantity = q, UnitPrice = p, ItemPrice = Bill.Dec(x2, "spolu") ?? q * p, Unit = Bill.Val(x2, "jednotka"), CurrencySymbol = Bill.Val(x2, "mena") } };
            }
            // This runs after displayPolozka, so when both elements are present the total replaces
            // the sale item in DisplayData.
            x2 = e.Element("displayCelkom");
            if (x2 != null)
                cmd.DisplayData = new DisplayData { DisplayTotal = new DisplayTotal { Text = Bill.Val(x2, "text"), Total = Bill.Dec(x2, "suma") ?? 0, CurrencySymbol = Bill.Val(x2, "mena") } };
            return cmd;
        }

        internal XElement ToXml()
        {
            // An empty CommandText is written as the token of Command, so a command built only
            // from the enum still has text.
            var e = new XElement("prikaz", string.IsNullOrEmpty(CommandText) ? GetToken(Command) : CommandText)
                .AddAttr("odpoved", Answer ? null : (bool?)false).AddAttr("predPredajom", BeforeSale ? (bool?)true : null)
                .AddAttr("text", DisplayText).AddAttr("pozicia", DisplayPosition != 1 ? (int?)DisplayPosition : null)
                .AddAttr("suma", DecValue != 0 ? (decimal?)DecValue : null).AddAttr("platidlo", MediumOfPayment.HasValue ? Bill.TagOf(MediumOfPayment.Value) : null);
            // EETData here is the property, passed to the static EETData.Get that builds the
            // "eetData" element.
            if (EETData != null) e.Add(EETData.Get(EETData));
            if (PayData != null) e.Add(PayData.Get(PayData));
            // A sale item takes precedence; the total is written only when no item is set.
            var item = DisplayData?.DisplaySaleItem;
            if (item != null)
                e.Add(new XElement("displayPolozka").AddAttr("nazov", item.Name).AddAttr("kod", item.Code).AddAttr("mnozstvo", item.Quantity).AddAttr("jednotka", item.Unit)
                    .AddAttr("cena", item.UnitPrice).AddAttr("spolu", item.ItemPrice).AddAttr("mena", item.CurrencySymbol));
            else if (DisplayData?.DisplayTotal != null)
                e.Add(new XElement("displayCelkom").AddAttr("text", DisplayData.DisplayTotal.Text).AddAttr("suma", DisplayData.DisplayTotal.Total).AddAttr("mena", DisplayData.DisplayTotal.CurrencySymbol));
            return e;
        }
    }
}
