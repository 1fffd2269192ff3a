using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Galviren.Classes;

namespace Galviren
{
    /// <summary>
    /// One line of a bill: a sold item (ItemType.Normal) or a text, separator, total or logo line.
    /// Prices are unit prices with VAT; the discount is an amount or a percentage of the line.
    /// </summary>
    [ComVisible(false)]
    public class BillItem
    {
        public ItemType ItemType { get; set; } = ItemType.Normal;

        /// <summary>
        /// Item name; for text and total lines the printed text.
        /// </summary>
        public string Name { get; set; }
        public string Code { get; set; }
        public decimal? Quantity { get; set; }
        public string UnitText { get; set; }
        public decimal? UnitPrice { get; set; }
        public Dph Dph { get; set; }
        public decimal? Discount { get; set; }
        public decimal? DiscountPercent { get; set; }
        public SaleItemTask SpecificationSale { get; set; } = SaleItemTask.Normal;
        public int? PLU { get; set; }
        public int Dpt { get; set; } = 1;
        public bool ReturnableContainer { get; set; }
        public FontAttribute Font { get; set; }

        /// <summary>
        /// Line price before discount (unit price × quantity). Storno, discount and negative items
        /// are always negative, e.g. a storno of 2 × 1.50 gives -3.00.
        /// </summary>
        public decimal? Price
        {
            get
            {
                if (!UnitPrice.HasValue || !Quantity.HasValue) return null;
                decimal p = UnitPrice.Value * Quantity.Value;
                if (SpecificationSale == SaleItemTask.Storno || SpecificationSale == SaleItemTask.Discount || SpecificationSale == SaleItemTask.NegativeItem)
                    p = -Math.Abs(p);
                return p;
            }
        }

        /// <summary>
        /// Discount of the line rounded to cents, with the sign of the line (10 % of -3.00 is -0.30).
        /// </summary>
        internal decimal DiscountValue
        {
            get
            {
                decimal p = Price ?? 0;
                decimal d = Discount.HasValue ? Math.Abs(Discount.Value) : Math.Abs(p) * (DiscountPercent ?? 0) / 100;
                return Math.Round(d, 2, MidpointRounding.AwayFromZero) * Math.Sign(p);
            }
        }

        /// <summary>
        /// Line total after discount, rounded to cents.
        /// </summary>
        internal decimal TotalPrice
        {
            get { return Math.Round((Price ?? 0) - DiscountValue, 2, MidpointRounding.AwayFromZero); }
        }

        internal static BillItem FromXml(XElement e, ItemType type)
        {
            decimal? dph = Bill.Dec(e, "dph");
            return new BillItem
            {
                ItemType = type,
                Name = type == ItemType.TextItem ? e.Value : Bill.Val(e, type == ItemType.Normal ? "nazov" : "text"),
                Code = Bill.Val(e, "kod"),
                Quantity = type == ItemType.Normal ? Bill.Dec(e, "mnozstvo") ?? 1 : (decimal?)null,
                UnitText = Bill.Val(e, "jednotka"),
                UnitPrice = Bill.Dec(e, "cena"),
                Dph = dph.HasValue ? new Dph(dph) : null,
                Discount = Bill.Dec(e, "zlava"),
                DiscountPercent = Bill.Dec(e, "zlavaPercent"),
                SpecificationSale = Bill.EnumVal<SaleItemTask>(e, "typ") ?? SaleItemTask.Normal,
                PLU = Bill.Int(e, "plu"),
                Dpt = Bill.Int(e, "oddelenie") ?? 1,
                ReturnableContainer = Bill.Bool(e, "zaloha") ?? false,
                Font = Bill.Int(e, "pismo")
            };
        }

        internal XElement ToXml()
        {
            switch (ItemType)
            {
                case ItemType.TextItem: return new XElement("text", Name ?? "").AddAttr("pismo", Font?.FontAttDefNo);
                case ItemType.SeparatorItem: return new XElement("oddelovac").AddAttr("pismo", Font?.FontAttDefNo);
                case ItemType.TotalSumar: return new XElement("suma").AddAttr("text", Name).AddAttr("pismo", Font?.FontAttDefNo);
                case ItemType.Logo: return new XElement("logo");
            }
            return new XElement("polozka")
                .AddAttr("nazov", Name).AddAttr("kod", Code).AddAttr("mnozstvo", Quantity).AddAttr("jednotka", UnitText)
                .AddAttr("cena", UnitPrice).AddAttr("dph", Dph?.Value).AddAttr("zlava", Discount).AddAttr("zlavaPercent", DiscountPercent)
                .AddAttr("typ", SpecificationSale != SaleItemTask.Normal ? SpecificationSale.ToString() : null).AddAttr("plu", PLU)
                .AddAttr("oddelenie", Dpt != 1 ? (int?)Dpt : null).AddAttr("zaloha", ReturnableContainer ? (bool?)true : null)
                .AddAttr("pismo", Font?.FontAttDefNo);
        }
    }
}
