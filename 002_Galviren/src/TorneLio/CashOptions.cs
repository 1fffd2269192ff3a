/*
 * Describes what each cash register model can do and what limits it has, for talking to that
 * register. Fixed tables keyed by model give name and barcode lengths, print line width, PLU and
 * DPT counts, per-packet record counts and the commands the model accepts. The model is copied
 * from the configuration given to the constructor and kept for the object's lifetime. Most answers
 * first collapse it to a shorter model group through GetCashShortType. When a CashInfo is
 * attached, its figures replace the tables for name length, barcode length, PLU count and DPT
 * count. Unsupported models or requests throw MessageException, and the message names the model
 * through GetCashName.
 */
using System.Runtime.InteropServices;
using Galviren.Classes;

namespace TorneLio
{

  /// <summary>
  /// Class with setting of cash.
  /// </summary>
  [ComVisible(false)]
  public class CashOptions
  {

    #region Interni promenne

    /// <summary>
    /// Typ pokladny.
    /// </summary>
    private CashType cashType;
    
    /// <summary>
    /// Informace o pokladně z konfiguračních souborů
    /// </summary>
    private CashInfo cashInfo;

    /// <summary>
    /// Konfigurace komunikace s pokladnou.
    /// </summary>
    private ConfigRegTelbetec config;

    /// <summary>
    /// Zda je nahrán paměťový modul v pokladně.
    /// </summary>
    private bool memoryModule;

    #endregion

    #region Konstruktory

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="config">Configuration of communications with cash.</param>
    public CashOptions(ConfigRegTelbetec config)
    {
      // The configuration is stored through the Config property, and the model is copied from it
      // once on the next line. Assigning a different Config later therefore leaves CashType, and
      // every table answer that depends on it, unchanged.
      this.Config = config;
      // cashType has no other writer, so every model-based lookup reflects the configuration given
      // here. An unmapped model is not rejected at construction; the first read of CashShortType
      // throws instead.
      this.cashType = config.CashType;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Holds optional per-register figures loaded from configuration files. While it is null,
    /// LengthName, LengthBarCode, CountPLU and CountDPT use the built-in tables. Once it is set,
    /// those four return its values without consulting the model. LineLength and the packet-size
    /// properties never read it.
    /// </summary>
    public CashInfo CashInfo
    {
      get { return cashInfo; }
      // The value is not validated, and assigning null brings back the table defaults.
      set { cashInfo = value; }
    }

    /// <summary>
    /// Zkrácený typ pokladny.
    /// </summary>
    public CashShortType CashShortType
    {
      // Recomputed from the stored model on every read. It throws MessageException for any model
      // that GetCashShortType does not map. Each property below that switches on it therefore
      // throws in that case before reaching its own default branch.
      get { return GetCashShortType(cashType); }
    }

    /// <summary>
    /// Get type of cash.
    /// </summary>
    public CashType CashType
    {
      // The full model, as opposed to the group. AllowOverwriteNegativeStockQuantity, GetCountPLU
      // and the journal checks in CanCommand use it, so they can tell EuroF200TX from EuroF200TE
      // even though both share one group.
      get { return cashType; }
    }

    /// <summary>
    /// Configuration of communications with cash.
    /// </summary>
    public ConfigRegTelbetec Config
    {
      get { return config; }
      // Replacing the configuration changes the base value that Timeout adds to. It does not
      // change the model captured by the constructor.
      set { config = value; }
    }

    /// <summary>
    /// Zda pokladna pracuje se skladem. Ano=true, Ne=false.
    /// </summary>
    public bool HasQuantityStock
    {
      get
      {
        // Only the EuroF100 group reports no stock; every other mapped group reports true. This
        // agrees with CanCommand, which rejects SetPLUWithQuantity for EuroF100 but still allows
        // SetPLUWithoutQuantity.
        switch (this.CashShortType)
        {
          case CashShortType.Unknown:
            throw new MessageException("Nepodporovaný typ pokladne.");
          case CashShortType.EuroF2000TAlpha:
            return true;
          case CashShortType.EuroF2000TEAlpha:
            return true;
          case CashShortType.EuroF500THandy:
            return true;
          case CashShortType.EuroF500TXHandy:
            return true;
          case CashShortType.EuroF500TEHandy:
            return true;
          case CashShortType.EuroF2100:
            return true;
          case CashShortType.EuroF100:
            return false;
          case CashShortType.EuroF200:
            return true;
          case CashShortType.EuroF500FP:
            return true;
          case CashShortType.EuroF50Mini:
            return true;
          case CashShortType.EuroF50Cash:
            return true;
          case CashShortType.EuroF150Flexy:
            return true;
          default:
            throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je definované, či pracuje so skladom zásob.");
        }
      }
    }

    /// <summary>
    /// Spôsob načítania vynuteného zápornéko stavu zásob: 0-zruš povel; 1-vynutí záporný stav.
    /// </summary>
    public bool AllowOverwriteNegativeStockQuantity
    {
      get
      {
        // Switches on the full model rather than the group, so EuroF200TE and EuroF200TX both
        // return true while EuroF2000T returns false. Unlike most properties here, an unlisted or
        // unmapped model gets false instead of an exception. That is because CashType is read
        // directly and GetCashShortType is never called.
        switch (this.CashType)
        {
          case CashType.EuroF2000TE:
            return true;
          case CashType.EuroF500TEHandy:
            return true;
          case CashType.EuroF200TE:
            return true;
          case CashType.EuroF200TX:
            return true;
          case CashType.EuroF2100TE:
            return true;
          default:
            return false;
        }
      }
    }

    /// <summary>
    /// Pocet znaku jmena PLU.
    /// </summary>
    public int LengthName
    {
      get
      {
        // A loaded CashInfo wins over the table. For example, if it carries LengthPluName 30, the
        // answer is 30 even for a group whose table entry is 14.
        if (this.CashInfo != null)
          return this.CashInfo.LengthPluName;
        else
        {
          // Defaults when no CashInfo is attached: 14 for EuroF2000TAlpha and EuroF500THandy, 18
          // for EuroF100 and EuroF50Mini, 42 for EuroF150Flexy, and 24 for the other groups.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              return 14;
            case CashShortType.EuroF2000TEAlpha:
              return 24;
            case CashShortType.EuroF500THandy:
              return 14;
            case CashShortType.EuroF500TXHandy:
              return 24;
            case CashShortType.EuroF500TEHandy:
              return 24;
            case CashShortType.EuroF2100:
              return 24;
            case CashShortType.EuroF100:
              return 18;
            case CashShortType.EuroF200:
              return 24;
            case CashShortType.EuroF500FP:
              return 24;
            case CashShortType.EuroF50Mini:
              return 18;
            case CashShortType.EuroF50Cash:
              return 24;
            case CashShortType.EuroF150Flexy:
              return 42;
            default:
              throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je nastavený počet znakov názvu položky.");
          }
        }
      }
    }

    /// <summary>
    /// Pocet znaku na radek pri tisku.
    /// </summary>
    public int LineLength
    {
      get
      {
        // Print width always comes from this table, even when CashInfo is set. Every group matches
        // its LengthName default except EuroF2000TAlpha and EuroF500THandy, which print 17
        // characters per line against 14-character names.
        switch (this.CashShortType)
        {
          case CashShortType.Unknown:
            throw new MessageException("Nepodporovaný typ pokladne.");
          case CashShortType.EuroF2000TAlpha:
            return 17;
          case CashShortType.EuroF2000TEAlpha:
            return 24;
          case CashShortType.EuroF500THandy:
            return 17;
          case CashShortType.EuroF500TXHandy:
            return 24;
          case CashShortType.EuroF500TEHandy:
            return 24;
          case CashShortType.EuroF2100:
            return 24;
          case CashShortType.EuroF100:
            return 18;
          case CashShortType.EuroF200:
            return 24;
          case CashShortType.EuroF500FP:
            return 24;
          case CashShortType.EuroF50Mini:
            return 18;
          case CashShortType.EuroF50Cash:
            return 24;
          case CashShortType.EuroF150Flexy:
            return 42;
          default:
            throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je nastavený počet znakov názvu položky.");
        }
      }
    }

    /// <summary>
    /// Pocet znaku cteciho kodu.
    /// </summary>
    public int LengthBarCode
    {
      get
      {
        // CashInfo.LengthBarCode takes precedence over the table whenever CashInfo is present.
        if (this.CashInfo != null)
          return this.CashInfo.LengthBarCode;
        else
        {
          // Defaults: 7 for EuroF2000TAlpha, EuroF500THandy and EuroF500TXHandy; 1 for EuroF500FP;
          // 18 for EuroF50Mini, EuroF50Cash and EuroF150Flexy; 9 for the remaining groups.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              return 7;
            case CashShortType.EuroF2000TEAlpha:
              return 9;
            case CashShortType.EuroF500THandy:
              return 7;
            case CashShortType.EuroF500TXHandy:
              return 7;
            case CashShortType.EuroF500TEHandy:
              return 9;
            case CashShortType.EuroF2100:
              return 9;
            case CashShortType.EuroF100:
              return 9;
            case CashShortType.EuroF200:
              return 9;
            case CashShortType.EuroF500FP:
              return 1;
            case CashShortType.EuroF50Mini:
              return 18;
            case CashShortType.EuroF50Cash:
              return 18;
            case CashShortType.EuroF150Flexy:
              return 18;
            default:
              throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je nastavená dĺžka čiarového kódu.");
          }
        }
      }
    }

    /// <summary>
    /// Modul s pameti: Ano=true, Ne=false.
    /// </summary>
    public bool MemoryModule
    {
      get { return memoryModule; }
      set { memoryModule = value; }
    }

    /// <summary>
    /// Pocet PLU.
    /// </summary>
    public int CountPLU
    {
      get
      {
        // CashInfo.CountPlu takes precedence. Otherwise the model table is read with
        // isMemoryModule false, so EuroF200TE yields 2400 and EuroF2100TE yields 6500. Timeout
        // builds on whichever value results.
        if (this.CashInfo != null)
          return this.CashInfo.CountPlu;
        else
          return CashOptions.GetCountPLU(this.CashType, false);
      }
    }


    /// <summary>
    /// Maps the full model to its PLU capacity. Only EuroF200TX, EuroF200TE and EuroF2100TE depend
    /// on isMemoryModule: with it they give 10000 or 21500, without it 2400 or 6500. An unlisted
    /// model returns 0 instead of throwing, so the caller receives a zero capacity rather than an
    /// error.
    /// </summary>
    internal static int GetCountPLU(CashType cashType, bool isMemoryModule)
    {
      switch (cashType)
      {
        case CashType.EuroF200TX:
          return isMemoryModule ? 10000 : 2400;
        case CashType.EuroF200TE:
          return isMemoryModule ? 10000 : 2400;
        case CashType.EuroF100T:
          return 1500;
        case CashType.EuroF2100TE:
          return isMemoryModule ? 21500 : 6500;
        case CashType.EuroF2000T:
          return 7000;
        case CashType.EuroF2000TE:
          return 7000;
        case CashType.EuroF500THandy:
          return 7000;
        case CashType.EuroF500TXHandy:
          return 7000;
        case CashType.EuroF500TEHandy:
          return 7000;
        case CashType.EuroF500FP:
          return 10;
        case CashType.EuroF50Mini:
          return 2000;
        case CashType.EuroF150Flexy:
          return 2000;
        case CashType.EuroF50Cash:
          return 10;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Čas spracovania povelu podľa počtu PLU.
    /// </summary>
    public int Timeout
    {
      get
      {
        // Adds one unit of Config.Timeout for every four PLUs above 8000, using integer division.
        // For example, a CashInfo count of 21500 adds (21500 - 8000) / 4 = 3375, and a count of
        // 8003 adds 0. Without CashInfo the table counts are at most 7000, so the extra time only
        // appears when CashInfo supplies a larger count. Config must not be null here.
        if (this.CountPLU > 8000)
          return this.Config.Timeout + ((this.CountPLU - 8000) / 4);
        else
          return this.Config.Timeout;
      }
    }

    /// <summary>
    /// Pocet tovarovych skupin (DPT).
    /// </summary>
    public int CountDPT
    {
      get
      {
        // CashInfo.CountDpt takes precedence over the table whenever CashInfo is present.
        if (this.CashInfo != null)
          return this.CashInfo.CountDpt;
        else
        {
          // Defaults: 8 for both EuroF2000T groups, 10 for EuroF100, 20 for EuroF50Mini and
          // EuroF150Flexy, 2 for EuroF50Cash, and 30 for the three Handy groups, EuroF2100,
          // EuroF200 and EuroF500FP.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              return 8;
            case CashShortType.EuroF2000TEAlpha:
              return 8;
            case CashShortType.EuroF500THandy:
              return 30;
            case CashShortType.EuroF500TXHandy:
              return 30;
            case CashShortType.EuroF500TEHandy:
              return 30;
            case CashShortType.EuroF2100:
              return 30;
            case CashShortType.EuroF100:
              return 10;
            case CashShortType.EuroF200:
              return 30;
            case CashShortType.EuroF500FP:
              return 30;
            case CashShortType.EuroF50Mini:
              return 20;
            case CashShortType.EuroF50Cash:
              return 2;
            case CashShortType.EuroF150Flexy:
              return 20;
            default:
              throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je napĺňanie DPT podporovené.");
          }
        }
      }
    }

    /// <summary>
    /// Pocet programovatelnych klaves.
    /// </summary>
    public int CountQuickPLU
    {
      get
      {
        // Only EuroF2100 (72 keys) and EuroF200 (20 keys) have a count; every other group throws.
        // CanCommand accepts the same two groups for SendQuickPLU and ReadQuickPLU, so a command
        // that passes that check can read this without error.
        switch (this.CashShortType)
        {
          case CashShortType.EuroF2100:
            return 72;
          case CashShortType.EuroF200:
            return 20;
          default:
            throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je napĺňanie programovateľných kláves podporovené.");
        }
      }
    }

    /// <summary>
    /// Pocet nacitanych PLU v paketu.
    /// </summary>
    public int CountReadPLUInPacket
    {
      get
      {
        // Read from the table only, with no CashInfo override. For each group the three packet
        // tables (plain PLU read, PLU report, sold PLUs) give decreasing counts, e.g. EuroF200
        // gives 32, 25 and 24, and EuroF100 gives 41, 31 and 29. EuroF500TXHandy is one higher
        // than EuroF500TEHandy in each table: 33, 26, 25 against 32, 25, 24.
        switch (this.CashShortType)
        {
          case CashShortType.EuroF2000TAlpha:
            return 43;
          case CashShortType.EuroF2000TEAlpha:
            return 32;
          case CashShortType.EuroF500THandy:
            return 43;
          case CashShortType.EuroF500TXHandy:
            return 33;
          case CashShortType.EuroF500TEHandy:
            return 32;
          case CashShortType.EuroF2100:
            return 32;
          case CashShortType.EuroF100:
            return 41;
          case CashShortType.EuroF200:
            return 32;
          case CashShortType.EuroF500FP:
            return 39;
          case CashShortType.EuroF50Mini:
            return 39;
          case CashShortType.EuroF150Flexy:
            return 39;
          case CashShortType.EuroF50Cash:
            return 39;
          default:
            throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je čítanie PLU podporovené.");
        }
      }
    }

    /// <summary>
    /// Delka paketu pro online predej.
    /// </summary>
    public int OnlinePacketLength
    {
      get
      {
        // Read from the table only. The length is 28 for EuroF2000TAlpha and EuroF500THandy, 32
        // for EuroF100, EuroF50Mini, EuroF150Flexy and EuroF50Cash, and 38 for the other groups.
        switch (this.CashShortType)
        {
          case CashShortType.EuroF2000TAlpha:
            return 28;
          case CashShortType.EuroF2000TEAlpha:
            return 38;
          case CashShortType.EuroF500THandy:
            return 28;
          case CashShortType.EuroF500TXHandy:
            return 38;
          case CashShortType.EuroF500TEHandy:
            return 38;
          case CashShortType.EuroF2100:
            return 38;
          case CashShortType.EuroF100:
            return 32;
          case CashShortType.EuroF200:
            return 38;
          case CashShortType.EuroF500FP:
            return 38;
          case CashShortType.EuroF50Mini:
            return 32;
          case CashShortType.EuroF150Flexy:
            return 32;
          case CashShortType.EuroF50Cash:
            return 32;
          default:
            throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je čítanie správy PLU podporovené.");
        }
      }
    }

    /// <summary>
    /// Pocet nacitanych PLU v paketu u cteni spravy PLU.
    /// </summary>
    public int CountReadReportPLUInPacket
    {
      get
      {
        // Gives the records expected per packet when reading the PLU report. It pairs with
        // ReadReportPLU in CanCommand, which accepts the same twelve groups listed here.
        switch (this.CashShortType)
        {
          case CashShortType.EuroF2000TAlpha:
            return 32;
          case CashShortType.EuroF2000TEAlpha:
            return 25;
          case CashShortType.EuroF500THandy:
            return 32;
          case CashShortType.EuroF500TXHandy:
            return 26;
          case CashShortType.EuroF500TEHandy:
            return 25;
          case CashShortType.EuroF2100:
            return 25;
          case CashShortType.EuroF100:
            return 31;
          case CashShortType.EuroF200:
            return 25;
          case CashShortType.EuroF500FP:
            return 29;
          case CashShortType.EuroF50Mini:
            return 29;
          case CashShortType.EuroF150Flexy:
            return 29;
          case CashShortType.EuroF50Cash:
            return 29;
          default:
            throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je čítanie správy PLU podporovené.");
        }
      }
    }

    /// <summary>
    /// Pocet nacitanych PLU v paketu u zjisteni stavu s nenulovym predajem.
    /// </summary>
    public int CountReadSaledPLUInPacket
    {
      get
      {
        // Gives the per-packet count for the sold-PLU read that CanCommand allows under
        // ReadSaledPLU. Each group is one below its report count, e.g. EuroF2000TAlpha gives 31
        // against 32, except EuroF100, which gives 29 against 31.
        switch (this.CashShortType)
        {
          case CashShortType.EuroF2000TAlpha:
            return 31;
          case CashShortType.EuroF2000TEAlpha:
            return 24;
          case CashShortType.EuroF500THandy:
            return 31;
          case CashShortType.EuroF500TXHandy:
            return 25;
          case CashShortType.EuroF500TEHandy:
            return 24;
          case CashShortType.EuroF2100:
            return 24;
          case CashShortType.EuroF100:
            return 29;
          case CashShortType.EuroF200:
            return 24;
          case CashShortType.EuroF500FP:
            return 28;
          case CashShortType.EuroF50Mini:
            return 28;
          case CashShortType.EuroF150Flexy:
            return 28;
          case CashShortType.EuroF50Cash:
            return 28;
          default:
            throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je čítanie predaných PLU s nenulovou hodnotou podporovené.");
        }
      }
    }

    #endregion

    #region Metody

    /// <summary>
    /// Kontrola povelu.
    /// </summary>
    /// <param name="cmd">Povel.</param>
    public void CanCommand(Commnad cmd)
    {
      // Checks cmd against the model: it returns normally when the model supports the command and
      // throws MessageException with a readable reason otherwise. Most branches test the model
      // group, the journal branches test the full model, and a few accept any model. A branch that
      // reads CashShortType still throws for a model GetCashShortType cannot map, even when its
      // inner switch has only a default that breaks.
      switch (cmd)
      {
        // None and any command not listed below end in the same unknown-operation error.
        case Commnad.None:
          throw new MessageException("Pokladňa požiadala o vykonanie neznámej operácie.");
        case Commnad.OnLine:
          // On-line sale is accepted for every group except EuroF50Mini and EuroF50Cash, which
          // reach the default branch.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje on-line predaj.");
          }
          break;
        case Commnad.DayReport:
          // The daily closing is accepted for all twelve mapped groups.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje dennú uzávierku.");
          }
          break;
        case Commnad.MonthReport:
          // The monthly closing and the secondary currency rate are rejected for every model. Both
          // switches contain only throwing branches, so control never reaches the next case.
          switch (this.CashShortType)
          {
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje mesačnú uzávierku.");
          }
        case Commnad.SecondaryCurse:
          // Unknown gets its own message here but is rejected just like every other group.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje nastavenie kurzu sekundárnej meny.");
          }
        case Commnad.ReadPLU:
          // Reading PLUs is accepted for all twelve groups.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje čítanie PLU");
          }
          break;
        case Commnad.SetPLUWithQuantity:
          // Loading PLUs with quantity leaves out EuroF100, which matches HasQuantityStock
          // returning false for that group.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje naplnenie PLU s množstvom.");
          }
          break;
        case Commnad.SetPLUWithoutQuantity:
          // Loading PLUs without quantity accepts all twelve groups, EuroF100 included.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF50Cash:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje naplnenie PLU s množstvom.");
          }
          break;
        case Commnad.ReadCountSaledPLU:
          // ReadCountSaledPLU, ReadReportPLU, ReadSaledPLU and DeleteSaledPLU each accept all
          // twelve groups.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje zistenie počtu PLU denného predaja s nenulovým množstvom.");
          }
          break;
        case Commnad.ReadReportPLU:
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje prečítanie správy PLU aj s nulovým predajom.");
          }
          break;
        case Commnad.ReadSaledPLU:
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje prečítanie denného predaja s nenulovým množstvom.");
          }
          break;
        case Commnad.DeleteSaledPLU:
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje vymazanie denného predaja.");
          }
          break;
        case Commnad.JournalSize:
          // The five journal branches switch on the full model and list the same ten models.
          // EuroF50Mini, EuroF150Flexy and EuroF50Cash are therefore rejected here even though
          // they pass the group-based checks. GetCashShortType is not called on this path, so an
          // unmapped model also gets the journal-specific message.
          switch (this.CashType)
          {
            case CashType.EuroF2000T:
              break;
            case CashType.EuroF2000TE:
              break;
            case CashType.EuroF500FP:
              break;
            case CashType.EuroF500THandy:
              break;
            case CashType.EuroF500TXHandy:
              break;
            case CashType.EuroF500TEHandy:
              break;
            case CashType.EuroF200TE:
              break;
            case CashType.EuroF200TX:
              break;
            case CashType.EuroF100T:
              break;
            case CashType.EuroF2100TE:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje zistenie dĺžky žurnálu.");
          }
          break;
        case Commnad.ReadTextJournal:
          switch (this.CashType)
          {
            case CashType.EuroF2000T:
              break;
            case CashType.EuroF2000TE:
              break;
            case CashType.EuroF500FP:
              break;
            case CashType.EuroF500THandy:
              break;
            case CashType.EuroF500TXHandy:
              break;
            case CashType.EuroF500TEHandy:
              break;
            case CashType.EuroF200TE:
              break;
            case CashType.EuroF200TX:
              break;
            case CashType.EuroF100T:
              break;
            case CashType.EuroF2100TE:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje vyčítanie el. žurnálu.");
          }
          break;
        case Commnad.ReadAndDeleteTextJournal:
          switch (this.CashType)
          {
            case CashType.EuroF2000T:
              break;
            case CashType.EuroF2000TE:
              break;
            case CashType.EuroF500FP:
              break;
            case CashType.EuroF500THandy:
              break;
            case CashType.EuroF500TXHandy:
              break;
            case CashType.EuroF500TEHandy:
              break;
            case CashType.EuroF200TE:
              break;
            case CashType.EuroF200TX:
              break;
            case CashType.EuroF100T:
              break;
            case CashType.EuroF2100TE:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje čítanie (s vymazaním) el. žurnálu.");
          }
          break;
        case Commnad.DeleteTextJournal:
          switch (this.CashType)
          {
            case CashType.EuroF2000T:
              break;
            case CashType.EuroF2000TE:
              break;
            case CashType.EuroF500FP:
              break;
            case CashType.EuroF500THandy:
              break;
            case CashType.EuroF500TXHandy:
              break;
            case CashType.EuroF500TEHandy:
              break;
            case CashType.EuroF200TE:
              break;
            case CashType.EuroF200TX:
              break;
            case CashType.EuroF100T:
              break;
            case CashType.EuroF2100TE:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje čítanie (s vymazaním) el. žurnálu.");
          }
          break;
        case Commnad.DeleteBinaryJournal:
          switch (this.CashType)
          {
            case CashType.EuroF2000T:
              break;
            case CashType.EuroF2000TE:
              break;
            case CashType.EuroF500FP:
              break;
            case CashType.EuroF500THandy:
              break;
            case CashType.EuroF500TXHandy:
              break;
            case CashType.EuroF500TEHandy:
              break;
            case CashType.EuroF200TE:
              break;
            case CashType.EuroF200TX:
              break;
            case CashType.EuroF100T:
              break;
            case CashType.EuroF2100TE:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje čítanie (s vymazaním) el. žurnálu.");
          }
          break;
        case Commnad.SendUnitItem:
          // Loading measurement units and DPTs is accepted for all twelve groups.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje naplnenie merných jednotiek.");
          }
          break;
        case Commnad.SendDPT:
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2000TAlpha:
              break;
            case CashShortType.EuroF2000TEAlpha:
              break;
            case CashShortType.EuroF500THandy:
              break;
            case CashShortType.EuroF500TXHandy:
              break;
            case CashShortType.EuroF500TEHandy:
              break;
            case CashShortType.EuroF500FP:
              break;
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF100:
              break;
            case CashShortType.EuroF200:
              break;
            case CashShortType.EuroF50Mini:
              break;
            case CashShortType.EuroF150Flexy:
              break;
            case CashShortType.EuroF50Cash:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje naplnenie tovarových skupín.");
          }
          break;
        case Commnad.SendQuickPLU:
          // Quick keys are limited to EuroF2100 and EuroF200, the only groups for which
          // CountQuickPLU has a value.
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF200:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje naplnenie programovateľných kláves.");
          }
          break;
        case Commnad.ReadQuickPLU:
          switch (this.CashShortType)
          {
            case CashShortType.Unknown:
              throw new MessageException("Nepodporovaný typ pokladne.");
            case CashShortType.EuroF2100:
              break;
            case CashShortType.EuroF200:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje prečítanie programovateľných kláves.");
          }
          break;
        case Commnad.ReadDPH:
          // ReadDPH through ReadFiscalInfo have only a default branch that breaks, so they are
          // accepted for any model GetCashShortType maps. For any other model, the property read
          // throws.
          switch (this.CashShortType)
          {
            default:
              break;
          }
          break;
        case Commnad.SendDPH:
          switch (this.CashShortType)
          {
            default:
              break;
          }
          break;
        case Commnad.ReadSystemFlag:
          switch (this.CashShortType)
          {
            default:
              break;
          }
          break;
        case Commnad.ReadUnitItems:
          switch (this.CashShortType)
          {
            default:
              break;
          }
          break;
        case Commnad.OpenCashDrawer:
          switch (this.CashShortType)
          {
            default:
              break;
          }
          break;
        case Commnad.ReadInfo:
          switch (this.CashShortType)
          {
            default:
              break;
          }
          break;
        case Commnad.ReadFiscalInfo:
          switch (this.CashShortType)
          {
            default:
              break;
          }
          break;
        case Commnad.CashInOut:
          // Cash in and out is accepted only for EuroF500FP. The message tells the operator to
          // make the deposit on the register by hand.
          switch (this.CashShortType)
          {
            case CashShortType.EuroF500FP:
              break;
            default:
              throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje vklad/výber v hotovosti. Vklad musíte spraviť ručne na pokladni.");
          }
          break;
        case Commnad.PrintIntervalReport:
          // Applies the same EuroF500FP-only rule as CashInOut, written as an if instead of a
          // switch.
          if (this.CashShortType != CashShortType.EuroF500FP)
            throw new MessageException("Pokladňa " + this.GetCashName() + " nepodporuje tlač intervalovej uzávierky.");
          break;
        default:
          throw new MessageException("Pokladňa požiadala o vykonanie neznámej operácie.");
      }
    }

    /// <summary>
    /// Create PLU flag for this cash.
    /// </summary>
    /// <returns>Return new instance of PLU flag.</returns>
    public PLUFlag CreatePLUFlag()
    {
      // Delegates to the static overload with the stored model, so both entry points share one
      // mapping.
      return CashOptions.CreatePLUFlag(this.CashType);
    }
    
    /// <summary>
    /// Create PLU flag for cash.
    /// </summary>
    /// <param name="cashType">Type of cash.</param>
    /// <returns>Return new instance of PLU flag.</returns>
    public static PLUFlag CreatePLUFlag(CashType cashType)
    {
      // Returns a new flag object on each call, chosen by group: PLUFlag100 for EuroF100,
      // PLUFlag50Mini for EuroF50Mini and EuroF150Flexy, PLUFlag50Cash for EuroF50Cash, and
      // PLUFlag200_500_2000 for the other mapped groups. An unmapped model throws from
      // GetCashShortType before the default branch is reached.
      switch (CashOptions.GetCashShortType(cashType))
      {
        case CashShortType.EuroF2000TAlpha:
          return new PLUFlag200_500_2000();
        case CashShortType.EuroF2000TEAlpha:
          return new PLUFlag200_500_2000();
        case CashShortType.EuroF500THandy:
          return new PLUFlag200_500_2000();
        case CashShortType.EuroF500TXHandy:
          return new PLUFlag200_500_2000();
        case CashShortType.EuroF500TEHandy:
          return new PLUFlag200_500_2000();
        case CashShortType.EuroF2100:
          return new PLUFlag200_500_2000();
        case CashShortType.EuroF100:
          return new PLUFlag100();
        case CashShortType.EuroF200:
          return new PLUFlag200_500_2000();
        case CashShortType.EuroF500FP:
          return new PLUFlag200_500_2000();
        case CashShortType.EuroF50Mini:
          return new PLUFlag50Mini();
        case CashShortType.EuroF150Flexy:
          return new PLUFlag50Mini();
        case CashShortType.EuroF50Cash:
          return new PLUFlag50Cash();
        default:
          throw new MessageException("Pre pokladňu " + CashOptions.GetCashName(cashType) + " nie je práca s príznakmi PLU podporovená.");
      }
    }

    /// <summary>
    /// Create DPT flag for this cash.
    /// </summary>
    /// <returns>Return new instance of DPT flag.</returns>
    public DPTFlag CreateDPTFlag()
    {
      // Every mapped group gets a new DPTFlagEuro, so the switch only decides whether to throw. A
      // model GetCashShortType cannot map throws from the CashShortType read first.
      switch (this.CashShortType)
      {
        case CashShortType.EuroF2000TAlpha:
          return new DPTFlagEuro();
        case CashShortType.EuroF2000TEAlpha:
          return new DPTFlagEuro();
        case CashShortType.EuroF500THandy:
          return new DPTFlagEuro();
        case CashShortType.EuroF500TXHandy:
          return new DPTFlagEuro();
        case CashShortType.EuroF500TEHandy:
          return new DPTFlagEuro();
        case CashShortType.EuroF2100:
          return new DPTFlagEuro();
        case CashShortType.EuroF100:
          return new DPTFlagEuro();
        case CashShortType.EuroF200:
          return new DPTFlagEuro();
        case CashShortType.EuroF500FP:
          return new DPTFlagEuro();
        case CashShortType.EuroF50Mini:
          return new DPTFlagEuro();
        case CashShortType.EuroF150Flexy:
          return new DPTFlagEuro();
        case CashShortType.EuroF50Cash:
          return new DPTFlagEuro();
        default:
          throw new MessageException("Pre pokladňu " + this.GetCashName() + " nie je práca s príznakmi tovarových skupín podporovená.");
      }
    }
    #endregion
    
    #region Staticke metody

    /// <summary>
    /// Get short type of set type of cash.
    /// </summary>
    /// <param name="cashType">Type of cash.</param>
    /// <returns>Return Short type of set type of cash.</returns>
    public static CashShortType GetCashShortType(CashType cashType)
    {
      // Collapses model variants into groups: EuroF200TX and EuroF200TE both become EuroF200, and
      // every other listed model has its own group. Thirteen models map to twelve groups, and any
      // other value throws MessageException.
      switch (cashType)
      {
        case CashType.EuroF100T:
          return CashShortType.EuroF100;
        case CashType.EuroF200TX:
          return CashShortType.EuroF200;
        case CashType.EuroF200TE:
          return CashShortType.EuroF200;
        case CashType.EuroF2100TE:
          return CashShortType.EuroF2100;
        case CashType.EuroF2000T:
          return CashShortType.EuroF2000TAlpha;
        case CashType.EuroF2000TE:
          return CashShortType.EuroF2000TEAlpha;
        case CashType.EuroF500FP:
          return CashShortType.EuroF500FP;
        case CashType.EuroF500THandy:
          return CashShortType.EuroF500THandy;
        case CashType.EuroF500TXHandy:
          return CashShortType.EuroF500TXHandy;
        case CashType.EuroF500TEHandy:
          return CashShortType.EuroF500TEHandy;
        case CashType.EuroF50Mini:
          return CashShortType.EuroF50Mini;
        case CashType.EuroF150Flexy:
          return CashShortType.EuroF150Flexy;
        case CashType.EuroF50Cash:
          return CashShortType.EuroF50Cash;
        default:
          throw new MessageException("Nepodporovaný typ pokladne.");
      }
    }

    #endregion

    #region Metody

    /// <summary>
    /// Get name of set type of cash.
    /// </summary>
    /// <returns>Return name of set type of cash</returns>
    internal string GetCashName()
    {
      // Uses the model stored at construction rather than Config.CashType, so the name matches
      // every other model-based answer.
      return CashOptions.GetCashName(this.cashType);
    }

    /// <summary>
    /// Get name of type of cash.
    /// </summary>
    /// <param name="cashType">Type of cash.</param>
    /// <returns>Return name of type of cash</returns>
    internal static string GetCashName(CashType cashType)
    {
      // Wraps the enum description from clsComm.GetDescription in single quotes for use in the
      // error messages above; a description X becomes 'X'.
      return "'" + clsComm.GetDescription(cashType) + "'";
    }
    #endregion
  }
}
