using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Galviren
{
    /// <summary>
    /// Czech EET sale data (field names as in the EET schema) with the codes returned by the
    /// service (FIK, BKP, PKP) and the error of the last send (ErrorType null or 0 = success).
    /// In XML it is one element "eetData" with an attribute per field.
    /// </summary>
    [ComVisible(false)]
    public class EETData
    {
        public string FIK;
        public string BKP;
        public string PKP;

        public string dic_popl;
        public string dic_poverujiciho;
        public int id_provoz;
        public string id_pokl;
        public string porad_cis;
        public DateTime dat_trzby;
        public decimal celk_trzba;
        public decimal? zakl_nepodl_dph;
        public decimal? zakl_dan1;
        public decimal? dan1;
        public decimal? zakl_dan2;
        public decimal? dan2;
        public decimal? zakl_dan3;
        public decimal? dan3;
        public decimal? cest_sluz;
        public decimal? pouzit_zboz1;
        public decimal? pouzit_zboz2;
        public decimal? pouzit_zboz3;
        public decimal? urceno_cerp_zuct;
        public decimal? cerp_zuct;
        /// <summary>
        /// 0 = standard, 1 = simplified (Tools.EET.Data.EETMod).
        /// </summary>
        public int rezim;
        public bool? prvni_zaslani;
        public EETSaleMode SaleMode;

        public string ErrorMessage;
        public int? ErrorType;

        /// <summary>
        /// A copy with the given codes and error; codes passed as null keep their old values.
        /// </summary>
        public EETData With(string fik = null, string bkp = null, string pkp = null, string message = null, int? messageNo = null)
        {
            var copy = (EETData)MemberwiseClone();
            copy.FIK = fik ?? FIK;
            copy.BKP = bkp ?? BKP;
            copy.PKP = pkp ?? PKP;
            copy.ErrorMessage = message;
            copy.ErrorType = messageNo;
            return copy;
        }

        public static XElement Get(EETData data)
        {
            var x = new XElement("eetData");
            foreach (FieldInfo f in typeof(EETData).GetFields())
            {
                object v = f.GetValue(data);
                if (v is DateTime) v = ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                else if (v is Enum) v = v.ToString();
                x.AddAttr(f.Name, v);
            }
            return x;
        }

        public static EETData Get(XElement e)
        {
            var data = new EETData();
            foreach (FieldInfo f in typeof(EETData).GetFields())
            {
                string s = e.AttributeValue(f.Name, true);
                if (s == null) continue;
                Type t = Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType;
                object v;
                if (t == typeof(string)) v = s;
                else if (t.IsEnum) v = Enum.Parse(t, s, true);
                else if (t == typeof(DateTime)) v = e.AttributeValueDate(f.Name);
                else if (t == typeof(decimal)) v = e.AttributeValueDecimal(f.Name);
                else if (t == typeof(bool)) v = e.AttributeValueBool(f.Name);
                else v = e.AttributeValueInt(f.Name);
                if (v != null) f.SetValue(data, v);
            }
            return data;
        }
    }
}
