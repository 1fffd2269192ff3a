using System.Globalization;
using System.Runtime.InteropServices;

namespace Galviren
{
    /// <summary>
    /// VAT rate of a bill item in percent (e.g. 20 for 20 %); a null Value means the rate was not given.
    /// </summary>
    [ComVisible(false)]
    public class Dph
    {
        public Dph()
        {
        }

        public Dph(decimal? value)
        {
            Value = value;
        }

        public decimal? Value { get; set; }

        public override string ToString()
        {
            return Value.HasValue ? Value.Value.ToString("0.##", CultureInfo.InvariantCulture) + "%" : "";
        }
    }
}
