/*
 * Models cash register settings as COM-exposed objects and converts them to and from the flat
 * lists of int byte values exchanged with the register. DPT and DPH records build their outgoing
 * bytes with GetDPT and GetDPH. Their static counterparts rebuild them from received data by
 * reading a fixed-width name, flag bytes and scaled integer amounts. The collection readers cut
 * packet data into fixed-size records and number them in arrival order. QuickPLUCollection pads
 * itself with blank keys and sorts by number before it serializes. DPTFlagEuro and SystemFlag
 * expose bit fields of their Data lists, and SystemFlag picks byte offsets from its EuroComm's
 * CashType, so EuroComm must be set before those members are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Galviren.Classes;

namespace TorneLio
{
    /// <summary>
    /// Department record with a name, flag bytes and a price. DPTNumber is not part of the
    /// serialized bytes; it is passed in separately when reading and appears only in error
    /// messages.
    /// </summary>
    [ProgId("Kelp.Galviren.TorneLioRegister.DPT")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6C56863F-CA09-3877-8C27-801F13143CA0")]
    public class DPT
    {
        private int dptNumber;
        private String name = "";
        private decimal price;
        /// <summary>
        /// Created through CashOptions.CreateDPTFlag, so the flag's byte layout and length depend
        /// on the register options in use, not on this class.
        /// </summary>
        private DPTFlag flag;
        /// <summary>
        /// Stored only for callers; neither GetDPT method writes or reads it.
        /// </summary>
        private decimal dph;

        /// <summary>
        /// euroComm must be non-null, because InitializeFlags dereferences it to create the flag.
        /// </summary>
        public DPT(clsComm euroComm)
        {
            InitializeFlags(euroComm);
        }

        public DPT(int dptNumber, clsComm euroComm)
        {
            this.dptNumber = dptNumber;
            InitializeFlags(euroComm);
        }

        private void InitializeFlags(clsComm euroComm)
        {
            flag = euroComm.CashOptions.CreateDPTFlag();
        }

        public int DPTNumber
        {
            get { return dptNumber; }
            set { dptNumber = value; }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public decimal Price
        {
            get { return price; }
            set { price = value; }
        }

        public DPTFlag Flag
        {
            get { return flag; }
            set { flag = value; }
        }

        public decimal DPH
        {
            get { return dph; }
            set { dph = value; }
        }

        /// <summary>
        /// Output layout is the name padded or cut to CashOptions.LengthName, then the flag bytes,
        /// then the price as a scaled integer. Any failure is rethrown as a MessageException that
        /// appends the department name and number, with the original exception kept as the inner
        /// one.
        /// </summary>
        internal List<int> GetDPT(int priceDecimals, clsComm euroComm)
        {
            try
            {
                List<int> data = new List<int>();
                data.AddRange(clsPacket.GetCashText(name, euroComm.CashOptions.LengthName));
                data.AddRange(flag.Data);
                // Checks the scaled price before the int cast below. The message argument names
                // the department, so an out-of-range price is reported with context. Example:
                // price 1.25 with priceDecimals 2 scales to 125.
                clsComm.CheckPozitiveIntRange(price * (decimal)Math.Pow(10, priceDecimals), String.Format("Cena tovarovej skupiny '{0}', DPT '{1}'", name, DPTNumber));
                // The decimal-to-int cast truncates toward zero, so extra digits are dropped, not
                // rounded. For example, 1.255 with 2 decimals becomes 125.5 and then 125.
                int shortPrice = (int)(price * (decimal)(Math.Pow(10, priceDecimals)));
                data.AddRange(clsComm.GetWord(shortPrice));
                return data;
            }
            catch (Exception exception)
            {
                throw new MessageException(exception.Message + String.Format(" Problém nastal pri príprave tovarovej skupiny '{0}' (číslo DPT {1}).", name, DPTNumber), exception);
            }
        }

        /// <summary>
        /// Consumes the caller's list from the front, removing the name and flag bytes, so the
        /// caller sees a shorter list afterwards. The price bytes are read but not removed.
        /// </summary>
        internal static DPT GetDPT(List<int> data, int decimalsPrice, int dptNumber, clsComm euroComm)
        {
			DPT dpt = new DPT(dptNumber, euroComm);
            dpt.Name = clsPacket.GetCashString(data, 0, euroComm.CashOptions.LengthName);
            data.RemoveRange(0, euroComm.CashOptions.LengthName);
			// The flag length comes from the fresh flag created in the constructor, so the
			// received layout must match the CreateDPTFlag template for these options.
			dpt.flag.Data = data.GetRange(0, dpt.flag.Data.Count);
            data.RemoveRange(0, dpt.flag.Data.Count);
			// Reverses the scaling in the instance GetDPT: 4 bytes read as an integer are divided
			// by 10^decimalsPrice, so 125 with 2 decimals gives 1.25.
			dpt.price = (decimal)(clsComm.GetDouble(data, 0, 4)) / (int)Math.Pow(10, decimalsPrice);
			return dpt;
        }
    }

    /// <summary>
    /// Two-byte department flag. Byte 0 packs a 4-bit tax level index (bits 0-3), a single-item
    /// flag (bit 4), a 2-bit sale kind (bits 5-6) and a sale-under-stock flag (bit 7). The helper
    /// arguments are read as byte index, first bit and bit width, which matches how the fields here
    /// sit side by side without overlap.
    /// </summary>
    [ProgId("Kelp.Galviren.TorneLioRegister.DPTFlagEuro")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    internal class DPTFlagEuro : FlagBase, DPTFlag
    {

        public DPTFlagEuro()
        {
            // Default template, so a new flag already carries valid bytes before any property is
            // set.
            Data = new List<int>(new int[] { 97, 7 });
        }

        public new List<int> Data
        {
            get { return base.Data; }
            set { base.Data = value; }
        }

        public int DPH
        {
            get { return GetInt(0, 0, 4); }
            set
            {
                // Allows only 0 to 7 even though four bits could hold up to 15. This matches the
                // 0-7 range that DPH.DphIndex enforces for tax levels.
                if (value < 0 || value > 7) throw new MessageException("Index daňovej hladiny mimo rozsah.");
                SetInt(0, 0, 4, value);
            }
        }

        public bool SaleOneItemOnly
        {
            get { return GetBit(0, 4); }
            set { SetBit(0, 4, value); }
        }

        public int SaleKind
        {
            get { return GetInt(0, 5, 2); }
            set
            {
                // Two bits at positions 5-6 hold exactly the four accepted values 0-3.
                if (value < 0 || value > 3) throw new MessageException("Index možnosti predaja mimo rozsah.");
                SetInt(0, 5, 2, value);
            }
        }

        public bool SaleUnderStock
        {
            get { return GetBit(0, 7); }
            set { SetBit(0, 7, value); }
        }

        public int PriceLimit
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

    }

    /// <summary>
    /// Ordered list of key codes for one programmable key. QuickPLU.GetData writes at most its
    /// first 16 entries.
    /// </summary>
    [ProgId("Kelp.Galviren.TorneLioRegister.QuickPLUKeysCollection")]
    [Guid("BF63E296-A7A6-3B34-81F8-615E93B7057B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class QuickPLUKeyCollection : List<QuickPLUKey>
    {
        public new void Add(QuickPLUKey quickPLUKeys)
        {
            base.Add(quickPLUKeys);
        }

        public new void Clear()
        {
            base.Clear();
        }
    }

    /// <summary>
    /// Programmable keys of the register. Serializing through GetQuickPLUCollection changes this
    /// list by adding blank entries and re-sorting it.
    /// </summary>
    [ProgId("Kelp.Galviren.TorneLioRegister.QuickPLUCollection")]
    [Guid("4E9A9E35-C4E8-367A-9076-321241A655F1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class QuickPLUCollection : List<QuickPLU>
    {
        public new void Add(QuickPLU quickPLU)
        {
            base.Add(quickPLU);
        }

        public new void Clear()
        {
            base.Clear();
        }

        public QuickPLU Create()
        {
            return new QuickPLU();
        }

        /// <summary>
        /// Validates and pads the collection first, then concatenates each key's fixed 26-value
        /// record in ascending number order. Example: CountQuickPLU 4 with keys numbered 2 and 4
        /// adds blank keys 1 and 3 and yields 4 × 26 = 104 values.
        /// </summary>
        internal List<int> GetQuickPLUCollection(clsComm euroComm)
        {
            List<int> data = new List<int>();
            ControlOdrerCollection(euroComm.CashOptions.CountQuickPLU);
            foreach (QuickPLU quickPLU in this)
                data.AddRange(quickPLU.GetData(euroComm));
            return data;
        }

        /// <summary>
        /// Throws if there are more entries than count or if any number is above count. Numbers of
        /// zero or below and duplicate numbers are not rejected. It then adds an empty QuickPLU for
        /// every number from 1 to count that is not present, so each slot is filled.
        /// </summary>
        private void ControlOdrerCollection(int count)
        {
            // The count check runs before padding, so padding can never push Count past the limit
            // when numbers are unique.
            if (Count > count) throw new MessageException("Príliš veľa programovateľných kláves pre naprogramovanie. Maximály počet programovateľných kláves: '" + count + "'.");
            foreach (QuickPLU quickPLU in this)
                if (quickPLU.QuickPLUNumber > count) throw new MessageException("Nepovolené poradové číslo '" + quickPLU.QuickPLUNumber + "' programovateľnej klávesy '" + quickPLU.Name + "'.");
            for (int i = 1; i <= count; i++)
            {
                bool exist = false;
                foreach (QuickPLU quickPLU in this)
                    if (quickPLU.QuickPLUNumber == i) { exist = true; break; }

                if (!exist) Add(new QuickPLU(i));
            }
            // Sorting after padding puts the added blanks in their numbered slots rather than at
            // the end.
            Sort(Compare);
        }

        /// <summary>
        /// Orders ascending by QuickPLUNumber; equal numbers compare as 0.
        /// </summary>
        private int Compare(QuickPLU quickPlu1, QuickPLU quickPlu2)
        {
            if (quickPlu1.QuickPLUNumber > quickPlu2.QuickPLUNumber) return 1;
            else if (quickPlu1.QuickPLUNumber == quickPlu2.QuickPLUNumber) return 0;
            else return -1;
        }

        /// <summary>
        /// Cuts each packet's data into 26-value records and numbers them 1, 2, 3 … across all
        /// packets in order, because ++number increments before use. GetRange throws if a packet's
        /// data length is not a multiple of 26.
        /// </summary>
        internal static QuickPLUCollection GetCollection(List<clsComm.Packet> packets, CashType cashType)
        {
            QuickPLUCollection quickPLUCollection = new QuickPLUCollection();
            int length = 26;
            int number = 0;
            foreach (clsComm.Packet packat in packets)
                for (int i = 0; i < packat.Data.Count; i = i + length)
                    quickPLUCollection.Add(QuickPLU.GetQuickPLU(cashType, packat.Data.GetRange(i, length), ++number));
            return quickPLUCollection;
        }
    }


    /// <summary>
    /// One programmable key: a name of up to 10 characters plus up to 16 key codes, serialized as a
    /// 26-value record.
    /// </summary>
    [ProgId("Kelp.Galviren.TorneLioRegister.QuickPLU")]
    [Guid("0C32EA7B-22DD-385C-9592-26412EB348A9")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class QuickPLU
    {
        private String name = "";
        private int quickPLUNumber;
        private QuickPLUKeyCollection quickPLUKeyCollection = new QuickPLUKeyCollection();

        public QuickPLU()
        {
        }

        public QuickPLU(int quickPLUNumber)
        {
            QuickPLUNumber = quickPLUNumber;
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public int QuickPLUNumber
        {
            get { return quickPLUNumber; }
            set { quickPLUNumber = value; }
        }

        public QuickPLUKeyCollection QuickPLUKeys
        {
            get { return quickPLUKeyCollection; }
            set { quickPLUKeyCollection = value; }
        }

        public int CountQuickPLUKeys
        {
            get { return quickPLUKeyCollection.Count; }
        }

        /// <summary>
        /// Enum.IsDefined with a string matches names exactly, case included, so the ignoreCase
        /// flag in Parse never widens what is accepted. Numeric strings are not names and also end
        /// in the exception.
        /// </summary>
        public void AddQuickPLUKey(String quickPLUKey)
        {
            if (Enum.IsDefined(typeof(QuickPLUKey), quickPLUKey))
                quickPLUKeyCollection.Add((QuickPLUKey)Enum.Parse(typeof(QuickPLUKey), quickPLUKey, true));
            else throw new MessageException("Neznámy kód '" + quickPLUKey + "' programovateľnej klávesy '" + name + "'.");
        }

        /// <summary>
        /// Hidden from COM, so COM clients see only the string overload. .NET callers can pass the
        /// enum directly without validation.
        /// </summary>
        [ComVisible(false)]
        public void AddQuickPLUKey(QuickPLUKey quickPLUKey)
        {
            quickPLUKeyCollection.Add(quickPLUKey);
        }

        public void ClearQuickPLUKeys()
        {
            quickPLUKeyCollection.Clear();
        }

        /// <summary>
        /// data is a GetRange copy from GetCollection, so removing the name here does not touch the
        /// packet. Every one of the remaining 16 values is added, zeros included as Empty, so a key
        /// read from the register reports CountQuickPLUKeys of 16.
        /// </summary>
        internal static QuickPLU GetQuickPLU(CashType cashType, List<int> data, int qPluNo)
        {
            QuickPLU quickPLU = new QuickPLU(qPluNo);
            int len = 10;
            quickPLU.Name = clsPacket.GetCashString(data, 0, len);
            data.RemoveRange(0, 10);
            foreach (int quickPLUKeyNo in data)
                quickPLU.AddQuickPLUKey(GetQuickPLUKeyNo(quickPLUKeyNo));
            return quickPLU;
        }

        /// <summary>
        /// Always produces 10 name values plus 16 key codes, 26 in total. Keys past the sixteenth
        /// are dropped, and missing ones are filled with Empty, which encodes as 0. Example: 3 keys
        /// give 3 codes and then 13 zeros.
        /// </summary>
        internal List<int> GetData(clsComm euroComm)
        {
            int itemLength = 26;
            int nameLength = 10;
            QuickPLUKey emptyKey = QuickPLUKey.Empty;
            List<int> data = new List<int>();
            data.AddRange(clsPacket.GetCashText(name, nameLength));
            for (int i = 0; i < itemLength - nameLength; i++)
            {
                QuickPLUKey quickPLUKey = emptyKey;
                if (i < quickPLUKeyCollection.Count) quickPLUKey = quickPLUKeyCollection[i];
                data.Add(GetQuickPLUKeyNo(quickPLUKey, euroComm));
                
            }
            return data;
        }

        /// <summary>
        /// Maps a key to its register code. Empty becomes 0, Question becomes 64, and Calculator
        /// becomes 198, but only when the communication object's CashType is EuroF2100TE; on any
        /// other type it throws. Every other key uses its numeric enum value.
        /// </summary>
        private int GetQuickPLUKeyNo(QuickPLUKey quickPLUKey, clsComm euroComm)
        {
            if (quickPLUKey == QuickPLUKey.Empty) return 0;
            if (quickPLUKey == QuickPLUKey.Question) return 64;
            if (quickPLUKey == QuickPLUKey.Calculator)
            {
                if (euroComm.CashType == CashType.EuroF2100TE) return 198; // Meni sa pri Euro2100TE
                throw new MessageException("Programovateľná PLU klávesa ('" + name + "') neumožňuje možnosť použiť tlačidlo 'Kalkulačka'.");
            }
            return (int)quickPLUKey;
        }
        /// <summary>
        /// Reverse mapping used when reading. Two codes each collapse to Empty (0, 195) and to
        /// Question (64, 39), so reading and then writing back can change those bytes. An unmatched
        /// code is cast as is, even when the enum has no member with that value.
        /// </summary>
        private static QuickPLUKey GetQuickPLUKeyNo(int quickPLUKey)
        {
            switch (quickPLUKey)
            {
                case 0: return QuickPLUKey.Empty;
                case 195: return QuickPLUKey.Empty;
                case 64: return QuickPLUKey.Question;
                case 39: return QuickPLUKey.Question;
                case 198: return QuickPLUKey.Calculator; // Meni sa pri Euro2100TE
                default: return (QuickPLUKey)quickPLUKey;
            }
        }
    }

    /// <summary>
    /// Register journal lines. JournalText ends every line with "\n", so lines "A" and "B" give
    /// "A\nB\n", and an empty journal gives "".
    /// </summary>
    [ProgId("Kelp.Galviren.TorneLioRegister.Journal")]
    [Guid("C9E4B153-5ED2-3858-852C-66D946221230")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Journal : List<String>
    {
        public new void Add(String line)
        {
            base.Add(line);
        }

        public new void Clear()
        {
            base.Clear();
        }

        public String JournalText
        {
            get
            {
                string text = "";
                foreach (string line in this)
                    text += line + "\n";
                return text;
            }
        }
    }

    [ProgId("Kelp.Galviren.TorneLioRegister.DPHCollection")]
    [Guid("68BEE45A-8EA8-34FC-9A06-060ECE64E66E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DPHCollection : List<DPH>
    {
        public DPHCollection()
            : base()
        { }

        public DPHCollection(DPH[] array)
            : base(array)
        { }

        public new void Add(DPH dph)
        {
            base.Add(dph);
        }

        public new void Clear()
        {
            base.Clear();
        }

        public DPH Create()
        {
            return new DPH();
        }

        /// <summary>
        /// Cuts packet data into 68-value records and numbers them from 1 across packets. The index
        /// is assigned directly to the field in DPH.GetDPH, so the 0-7 check of DphIndex is not
        /// applied to it.
        /// </summary>
        internal static DPHCollection GetCollection(List<clsComm.Packet> packets, int decimalsShowPrice)
        {
            DPHCollection dphCollection = new DPHCollection();
            int length = 68;
            int number = 1;
            foreach (clsComm.Packet packat in packets)
                for (int i = 0; i < packat.Data.Count; i = i + length)
                    dphCollection.Add(DPH.GetDPH(packat.Data.GetRange(i, length), number++, decimalsShowPrice));
            return dphCollection;
        }

        public bool ExistDPH(decimal dph)
        {
            return GetDPH(dph) != null;
        }

        /// <summary>
        /// Returns the first entry whose rate equals dph, or null. Decimal equality ignores scale,
        /// so 20 matches a stored 20.00.
        /// </summary>
        public DPH GetDPH(decimal dph)
        {
            foreach (DPH item in this)
                if (item.DphVal == dph) return item;
            return null;
        }

        /// <summary>
        /// Returns the first entry with that index, or null if there is none.
        /// </summary>
        public DPH GetDPHByIndex(int dphIndex)
        {
            foreach (DPH dph in this)
                if (dph.DphIndex == dphIndex) return dph;
            return null;
        }
    }

    /// <summary>
    /// One tax level: a 10-character name, a rate with two decimals, and day totals filled only
    /// when it is read from the register.
    /// </summary>
    [Guid("EF574122-E932-3A8C-8040-1F3253E6FD4F")]
    [ProgId("Kelp.Galviren.TorneLioRegister.DPH")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DPH
    {
        public const decimal DisabledDPHValue = 100M;
        /// <summary>
        /// 655.35 × 100 = 65535, the largest value the two rate bytes written by GetDPH can hold.
        /// </summary>
        public const decimal InvoiceDPHValue = 655.35M;

        private decimal dphVal;
        private int dphIndex;
        private string name;
        private decimal dayNetto;
        private decimal monthNetto;
        private decimal monthSale;
        private decimal daySale;

        public DPH()
        { }

        /// <summary>
        /// The index goes through the range-checked setter. The rate 100 equals DisabledDPHValue.
        /// </summary>
        public DPH(int index)
        {
            DphIndex = index;
            Name = "DPH---";
            DphVal = 100M;
        }

        public DPH(int index, string name, decimal dphVal)
        {
            DphIndex = index;
            Name = name;
            DphVal = dphVal;
        }


        public decimal DphVal
        {
            get { return dphVal; }
            set { dphVal = value; }
        }

        public int DphIndex
        {
            get { return dphIndex; }
            set
            {
                // Accepts 0 to 7, which matches the 4-bit tax index in DPTFlagEuro.DPH.
                if (value < 0 || value > 7)
                    throw new MessageException(String.Format("Index hladiny DPH '{0}' musí byť v rozmedzí 0 až 7.", value));
                dphIndex = value;
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                // A null name throws from value.Length as a NullReferenceException, not a
                // MessageException.
                if (value.Length > 10) throw new MessageException(String.Format("Popis hladiny DPH '{0}' nesmie byť väčší, ako 10 znakov.", value));
                name = value;
            }
        }

        public decimal DayNetto
        {
            get { return dayNetto; }
        }

        public decimal MonthNetto
        {
            get { return monthNetto; }
        }

        public decimal MonthSale
        {
            get { return monthSale; }
        }

        public decimal DaySale
        {
            get { return daySale; }
        }

        /// <summary>
        /// Writes the name padded or cut to 10 values, then the rate × 100 as two bytes, with byte
        /// 0 written before byte 1. Example: 20 becomes 2000. The cast truncates, so 20.005 also
        /// becomes 2000.
        /// </summary>
        internal List<int> GetDPH()
        {
            List<int> list = new List<int>();
            list.AddRange(clsPacket.GetCashText(name, 10));
            list.Add(clsComm.GetByte((int)(dphVal * 100.0M), 0));
            list.Add(clsComm.GetByte((int)(dphVal * 100.0M), 1));
            return list;
        }

        /// <summary>
        /// Record offsets: name at 0-9, rate at 10-11 divided by 100 (2000 gives 20.00), day sale
        /// as 8 bytes at 12, and day netto as 8 bytes at 20. Both totals are divided by
        /// 10^decimalsShowPrice. The object initializer sets the fields directly, so the Name
        /// length check and the DphIndex range check are skipped.
        /// </summary>
        internal static DPH GetDPH(List<int> data, int dphNo, int decimalsShowPrice)
        {
            DPH dph = new DPH()
            {
                name = clsPacket.GetCashString(data, 0, 10),
                dphIndex = dphNo,
                dphVal = (decimal)clsComm.GetDouble(data, 10, 2) / (int)(Math.Pow(10, 2)),
                daySale = (decimal)clsComm.GetDouble8(data, 12) / (int)Math.Pow(10, decimalsShowPrice),
                dayNetto = (decimal)clsComm.GetDouble8(data, 20) / (int)Math.Pow(10, decimalsShowPrice)
            };
            return dph;
        }

        public override string ToString()
        {
            return base.ToString() + " {DpnIndex:" + dphIndex + ",Name:" + name + ",DPH:" + DphVal + "}";
        }
    }

    /// <summary>
    /// Register system settings held as a raw byte list. The default template and several field
    /// offsets depend on the cash type: the four-type group gets a 40-value template, and every
    /// other type gets a 34-value one.
    /// </summary>
    [Guid("17CC563E-5E61-396F-94C9-C1AF6C7FA4D1")]
    [ProgId("Kelp.Galviren.TorneLioRegister.SystemFlag")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SystemFlag : FlagBase
    {
        private clsComm euroComm;

        public SystemFlag(clsComm euroComm)
        {
            // euroComm must be non-null, because its CashType is read right away to choose the
            // template.
            EuroComm = euroComm;
            if (EuroComm.CashType == CashType.EuroF100T ||
                EuroComm.CashType == CashType.EuroF200TE ||
                EuroComm.CashType == CashType.EuroF200TX ||
                EuroComm.CashType == CashType.EuroF2100TE)
            {
                Data = new List<int>(new int[] { 18, 18, 47, 9, 0, 0, 1, 0, 2, 0, 9, 0, 26, 130, 0, 0, 2, 0, 0, 8, 0, 0, 0, 0, 0, 0, 0, 0, 49, 56, 49, 48, 52, 48, 51, 48, 48, 52, 48, 58 });
            }
            else
            {
                Data = new List<int>(new int[] { 18, 18, 207, 4, 2, 0, 1, 0, 2, 0, 44, 0, 16, 0, 232, 3, 15, 0, 232, 3, 15, 0, 49, 55, 53, 51, 51, 54, 51, 48, 48, 52, 48, 57 });
            }
        }

        public clsComm EuroComm
        {
            get { return euroComm; }
            set { euroComm = value; }
        }

        public new List<int> Data
        {
            get { return base.Data; }
            set { base.Data = value; }
        }


        /// <summary>
        /// Its position differs by cash type: bits 4-5 of byte 3 for the first group and bits 5-6
        /// for the second. Any other type throws. In the getter, the bare block after the else-if
        /// runs only when neither group matched, since both branches return.
        /// </summary>
        public int DecimalsDispPrice
        {
            get
            {
                if (EuroComm.CashType == CashType.EuroF500FP ||
                    EuroComm.CashType == CashType.EuroF500TEHandy ||
                    EuroComm.CashType == CashType.EuroF500THandy ||
                    EuroComm.CashType == CashType.EuroF500TXHandy ||
                   EuroComm.CashType == CashType.EuroF2000T ||
                   EuroComm.CashType == CashType.EuroF2000TE)
                {
                    return GetInt(3, 4, 2);
                }
                else if (EuroComm.CashType == CashType.EuroF100T ||
                          EuroComm.CashType == CashType.EuroF200TE ||
                          EuroComm.CashType == CashType.EuroF200TX ||
                          EuroComm.CashType == CashType.EuroF2100TE)
                {
                    return GetInt(3, 5, 2);
                }
                {
                    throw new MessageException("Pre daný typ pokladne nie sú implementované systémové príznaky.");
                }
            }

            set
            {
                // The range is checked before the cash type, so a bad value reports a range error
                // even on an unsupported type.
                if (value < 0 || value > 3) throw new MessageException("Počet desatinných miest pre zobrazenie ceny a dane mimo rozsah.");
                if (EuroComm.CashType == CashType.EuroF500FP ||
                    EuroComm.CashType == CashType.EuroF500TEHandy ||
                    EuroComm.CashType == CashType.EuroF500THandy ||
                    EuroComm.CashType == CashType.EuroF500TXHandy ||
                   EuroComm.CashType == CashType.EuroF2000T ||
                   EuroComm.CashType == CashType.EuroF2000TE)
                {
                    SetInt(3, 4, 2, value);
                }
                else if (EuroComm.CashType == CashType.EuroF100T ||
                         EuroComm.CashType == CashType.EuroF200TE ||
                         EuroComm.CashType == CashType.EuroF200TX ||
                         EuroComm.CashType == CashType.EuroF2100TE)
                {
                    SetInt(3, 5, 2, value);
                }
                else
                {
                    throw new MessageException("Pre daný typ pokladne nie sú implementované systémové príznaky.");
                }
            }
        }

        public int DecimalsShowPrice
        {
            get
            {
                // Byte 0 packs show decimals (bits 0-2), round decimals (bits 3-5) and round type
                // (bits 6-7).
                return GetInt(0, 0, 3);
            }
            set
            {
                if (value < 0 || value > 3) throw new MessageException("Počet desatinných miest pre zobrazenie ceny a dane mimo rozsah.");
                SetInt(0, 0, 3, value);
            }
        }

        public int DecimalsRoundPrice
        {
            get
            {
                return GetInt(0, 3, 3);
            }
            set
            {
                if (value < 0 || value > 3) throw new MessageException("Počet desatinných miest, na ktoré sa má zaokrúhľovať cena mimo rozsah.");
                SetInt(0, 3, 3, value);
            }
        }

        public int RoundType
        {
            get
            {
                return GetInt(0, 6, 2);
            }
            set
            {
                if (value < 0 || value > 3) throw new MessageException("Spôsob zaokrúhľovania mimo rozsah.");
                SetInt(0, 6, 2, value);
            }
        }

        public int DecimalsRoundTax
        {
            get
            {
                // Byte 1 mirrors byte 0: tax rounding decimals (bits 0-2), total sum rounding
                // decimals (bits 3-5) and tax calculation type (bits 6-7).
                return GetInt(1, 0, 3);
            }
            set
            {
                if (value < 0 || value > 3) throw new MessageException("Počet desatinných miest, na ktoré sa má zaokrúhľovať daň mimo rozsah.");
                SetInt(1, 0, 3, value);
            }
        }

        public int DecimalsRoundTotalSum
        {
            get
            {
                return GetInt(1, 3, 3);
            }
            set
            {
                if (value < 0 || value > 3) throw new MessageException("Počet desatinných miest pre zaokrúhľovanie ceny nákupu mimo rozsah.");
                SetInt(1, 3, 3, value);
            }
        }

        public int TaxCalculationType
        {
            get
            {
                return GetInt(1, 6, 2);
            }
            set
            {
                // The field is two bits wide, but only 0 and 1 are accepted.
                if (value < 0 || value > 1) throw new MessageException("Spôsob výpočtu dane mimo rozsah.");
                SetInt(1, 6, 2, value);
            }
        }

        public int DecimalsInputQuantity
        {
            get
            {
                // Byte 2 holds the quantity input decimals in bits 0-1 and the free lines between
                // bills in bits 2-4.
                return GetInt(2, 0, 2);
            }
            set
            {
                if (value < 0 || value > 3) throw new MessageException("Počet desatinných miest pre zadávanie množstva mimo rozsah.");
                SetInt(2, 0, 2, value);
            }
        }

        public int CountFreeLineBeetweanTwoBills
        {
            get
            {
                return GetInt(2, 2, 3);
            }
            set
            {
                if (value < 0 || value > 6) throw new MessageException("Počet voľných riadkov medzi účtenkami mimo rozsah.");
                SetInt(2, 2, 3, value);
            }
        }

        public int LastBillNo
        {
            get
            {
                // Bytes 4-5 hold the last bill number as a two-byte integer.
                return (int)clsComm.GetDouble(Data, 4, 2) + 1 - 1;
            }
            set
            {
                // Accepts 1 to 9998. The word is written into bytes 4 and 5 directly instead of
                // through SetInt.
                if (value < 1 || value > 9998) throw new MessageException("Číslo účtenky mimo rozsah.");
                Data[4] = clsComm.GetWord(value + 1 - 1)[0];
                Data[5] = clsComm.GetWord(value + 1 - 1)[1];
            }
        }

        public int CashNo
        {
            get
            {
                // Uses all 8 bits of byte 6, but only 0 to 7 are accepted.
                return GetInt(6, 0, 8);
            }
            set
            {
                if (value < 0 || value > 7) throw new MessageException("Číslo pokladnice mimo rozsah.");
                SetInt(6, 0, 8, value);
            }
        }

        public int LastBillNoReset
        {
            get
            {
                // Bit 0 of byte 7.
                return GetInt(7, 0, 1);
            }
            set
            {
                if (value < 0 || value > 1) throw new MessageException("Nulovanie poradového čísla účtenky mimo rozsah.");
                SetInt(7, 0, 1, value);
            }
        }

        /// <summary>
        /// Split across two bytes: the low bit sits in bit 7 of the byte at SafeModeByteIndex, and
        /// value / 2 sits in bits 0-1 of the next byte. Example: 3 stores 1 and 1, which read back
        /// as 1 + 1 × 2 = 3; 4 stores 0 and 2.
        /// </summary>
        public int SafeMode
        {
            get
            {
                return GetInt(SafeModeByteIndex(), 7, 1) + GetInt(SafeModeByteIndex() + 1, 0, 2) * 2;
            }
            set
            {
                if (value < 0 || value > 4) throw new MessageException("Úsporný režim mimo rozsah.");
                SetInt(SafeModeByteIndex(), 7, 1, value % 2);
                SetInt(SafeModeByteIndex() + 1, 0, 2, value / 2);
            }
        }

        /// <summary>
        /// Read-only. Twelve bytes taken as characters are parsed as hours, minutes, seconds, day,
        /// month and a two-digit year. The null provider means the current culture is used. Text
        /// that does not parse throws a MessageException that includes the raw string.
        /// </summary>
        public DateTime Date
        {
            get
            {
                int[] data = Data.GetRange(DateByteIndex(), 12).ToArray();
                string dateString = "";
                for (int i = 0; i < data.Length; i++) dateString += ((char)data[i]).ToString();
                DateTime result = DateTime.Now;
                if (!DateTime.TryParseExact(dateString, "HHmmssddMMyy", null, System.Globalization.DateTimeStyles.None, out result))
                    throw new MessageException(String.Format("Zo systémových príznakov pokladne sa nepodarilo zistiť čas (dáta času: {0}).", dateString));
                return result;
            }
        }

        /// <summary>
        /// Unlike DecimalsDispPrice, any type outside the four-type group falls back to 12 instead
        /// of throwing.
        /// </summary>
        private int SafeModeByteIndex()
        {
            if (EuroComm.CashType == CashType.EuroF100T ||
                EuroComm.CashType == CashType.EuroF200TE ||
                EuroComm.CashType == CashType.EuroF200TX ||
                EuroComm.CashType == CashType.EuroF2100TE)
            {
                return 18;
            }
            else
            {
                return 12;
            }
        }

        /// <summary>
        /// Each offset plus 12 date bytes ends exactly at the end of the matching default template:
        /// 28 + 12 = 40 and 22 + 12 = 34.
        /// </summary>
        private int DateByteIndex()
        {
            if (EuroComm.CashType == CashType.EuroF100T ||
                EuroComm.CashType == CashType.EuroF200TE ||
                EuroComm.CashType == CashType.EuroF200TX ||
                EuroComm.CashType == CashType.EuroF2100TE)
            {
                return 28;
            }
            else
            {
                return 22;
            }
        }
    }
}
