/*
 * Extends the cash printer so that fiscal bills are reported to the EET service before, or instead
 * of, being printed. SendBill picks a path for each bill. Bills that are non-fiscal, have no EET
 * data, or already carry a FIK go straight to printing. In Print mode only a signed request is
 * built, to obtain its PKP. In the other modes the data is sent and the returned codes are stored
 * on the bill, which is then printed unless the mode is Send. Every operation that needs signing
 * runs through WithCertificate, which loads the certificate and passes it to a callback. PrintBill
 * records one odpoved in the bill's answer collection, whether printing succeeds or fails.
 */
using Galviren.Classes.Common;
using Galviren.Classes.Device.CashPrinter;
using Galviren.Classes.ProcessingData;
using Galviren.Core;
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Tools.EET;
using Tools.EET.Data;
using Tools.EET.Response;

namespace Galviren.Classes.Device.EET
{
    public class EETOnline : CashPrinter.CashPrinter
    {
        /// <summary>
        /// Typed copy of the constructor config, so the EET settings (mode, certificate source,
        /// service URL and wait) can be read without casting the base config.
        /// </summary>
        private readonly EETOnlineConfig EETConfig;

        #region CTor

        public EETOnline(EETOnlineConfig config) : base(config)
        {
            EETConfig = config;
        }

        #endregion

        #region CashPrinter overrides

        public override bool SendBill(Bill bill)
        {
            // Bills that need no EET handling, or were already registered (FIK present), print
            // without the error-tolerant flag, so a print failure is reported as an error.
            if (bill.NonFiscal || bill.EETData == null || !string.IsNullOrEmpty(bill.EETData.FIK))
                return PrintBill(bill, false);

            // This check comes after the early return, so non-fiscal or already registered bills
            // still print while EET is disabled.
            if (EETConfig.OnlineMode == EETOnlineMode.Disabled)
                throw new MessageException(Properties.Resources.EETOnline_EETDisabledError);

            var eetData = bill.EETData;

            if (eetData.SaleMode == EETSaleMode.Print)
            {
                // In Print mode nothing is sent: the request is built only so its PKP can be
                // copied onto the bill before printing.
                var eetRequest = WithCertificate(cert =>  ProvideEETTrzba(cert, eetData, true));
                bill.EETData = bill.EETData.With(pkp: eetRequest.PKP);
            }
            else
            {
                // The bill's EETData is replaced with the version returned by SendEETData, which
                // carries either the codes or an error message and number. In Send mode the method
                // reports success without printing.
                bill.EETData = SendEETData(eetData, true);
                if (eetData.SaleMode == EETSaleMode.Send)
                    return true;
            }

            return PrintBill(bill, true);
        }

        private bool PrintBill(Bill bill, bool forceErrorsAsWarnings)
        {
            // Builds a default Information-level answer and lets the caller adjust it before
            // adding it to the bill. Time and BillNoStr come from the EET data only when a FIK
            // exists; otherwise they are the current time and an empty string.
            Action<Func<odpoved, odpoved>> handleOdpovedFromCashPrinter = onUpdateOdpoved =>
            {
                var odp = onUpdateOdpoved(new odpoved
                {
                    Command = Command.Sale,
                    DeviceIsReady = true,
                    EETData = bill.EETData,
                    EventType = TraceEventType.Information,
                    EventTypeApp = TraceEventType.Information,
                    ServerIsOn = true,
                    Time = bill.EETData != null && !string.IsNullOrEmpty(bill.EETData.FIK) ? bill.EETData.dat_trzby : DateTime.Now,
                    BillNoStr = bill.EETData != null && !string.IsNullOrEmpty(bill.EETData.FIK) ? bill.EETData.porad_cis : ""
                });
                bill.ReturnedAnswerCollection.Add(odp);
            };
            
            try
            {
                // The base call comes first in the OR, so it always runs. With
                // forceErrorsAsWarnings, a false result from the printer still returns true.
                var result = base.SendBill(bill) || forceErrorsAsWarnings;
                handleOdpovedFromCashPrinter(o => o);
                return result;
            }
            catch (Exception exPrint)
            {
                // A print exception is not rethrown. It is recorded as Warning when errors are
                // forced to warnings, otherwise as Error, and the method returns false in both
                // cases.
                handleOdpovedFromCashPrinter(o =>
                {
                    o.Message = exPrint.Message;
                    o.IsError = true;
                    TraceEventType eventType = forceErrorsAsWarnings ? TraceEventType.Warning : TraceEventType.Error;
                    o.EventType = eventType;
                    o.EventTypeApp = eventType;
                    return o;
                });
                return false;
            }
        }

        #endregion

        #region EET Processing

        /// <summary>
        /// Maps the service response onto a new EETData. A null response gives message "Unknown
        /// error" and number 999. A real error (not SuccessWithWarning) gives "text (code)" and the
        /// error type as the number. A timeout gives number -1. Anything else stores only FIK, BKP
        /// and PKP. Exceptions from sending propagate to the caller.
        /// </summary>
        internal EETData SendEETData(EETData data, bool firstSentDefault)
        {
            if (EETConfig.OnlineMode == EETOnlineMode.Disabled)
                throw new MessageException(Properties.Resources.EETOnline_EETDisabledError);

            if (!string.IsNullOrEmpty(data.FIK)) return data; //pokud už FIK je, nezpracovávej znovu (to může nastat, když se ve funkci pro vystavení účtenky znovu volá odeslání)

            EETResponse response = SendAndGetResponse(data, firstSentDefault);

            // check
            if (response == null)
            {
                GlobalGalviren.ServerManager.LogAction(string.Format("EET: Unknown error"));
                data = data.With(message: "Unknown error", messageNo: 999);
            }
            else if (response.Error != null && response.Error.ErrorType != EEOdpovedChyba.EETErrorType.SuccessWithWarning)
            {
                data = data.With(response.FIK, response.BKP, response.PKP, string.Format("{0} ({1})", response.Error.Text, response.Error.Code), (int)response.Error.ErrorType);
            }
            else if (response.IsTimeout)
            {
                data = data.With(response.FIK, response.BKP, response.PKP, "EET server není k dispozici.", -1);
            }
            else
            {
                data = data.With(response.FIK, response.BKP, response.PKP);
            }

            // Raw request and response are logged only in debug mode and only when a response
            // exists.
            if (GlobalGalviren.IsDebugMode && response != null)
            {
                GlobalGalviren.ServerManager.LogAction(response.DebugRequestData);
                GlobalGalviren.ServerManager.LogAction(response.DebugResponseData);
            }

            return data;
        }

        private EETEmbedded ProvideEmbedded()
        {
            // A new client is created for each call, using the configured URL and maximum wait.
            return new EETEmbedded(this.EETConfig.ServiceUrl, "OdeslaniTrzby", EETConfig.ServiceMaxWait);
        }

        private EETTrzba ProvideEETTrzba(X509Certificate2 cert, EETData data, bool firstSentDefault)
        {
            // Copies the bill's EET fields into request arguments. FirstSent falls back to
            // firstSentDefault when the data leaves it null, and TestMode is set for either test
            // mode.
            var trzbaParams = new EETTrzba.EETTrzbaArgs
            {
                Dic = data.dic_popl,
                PaperNo = data.porad_cis,
                PaperTotalPriceDph = data.celk_trzba,
                PaperBaseTax1 = data.zakl_dan1,
                PaperTax1 = data.dan1,
                PaperBaseTax2 = data.zakl_dan2,
                PaperTax2 = data.dan2,
                PaperBaseTax3 = data.zakl_dan3,
                PaperTax3 = data.dan3,
                PaperSuppliedDate = data.dat_trzby,
                FirstSent = data.prvni_zaslani ?? firstSentDefault,
                CashDeskId = data.id_pokl,
                OfficeId = data.id_provoz,
                PaymentMode = (EETMod)data.rezim,
                Certificate = cert,
                DicOfDelegation = data.dic_poverujiciho,
                PaperBaseTaxWithTaxExemtion = data.zakl_nepodl_dph,
                PaperTotalPriceForNextSettlement = data.urceno_cerp_zuct,
                PaperTotalPriceIsSettlement = data.cerp_zuct,
                PaperUsedGoodsTotalPriceTax1 = data.pouzit_zboz1,
                PaperUsedGoodsTotalPriceTax2 = data.pouzit_zboz2,
                PaperUsedGoodsTotalPriceTax3 = data.pouzit_zboz3,
                TotalPriceInTravelAgencyDphMode = data.cest_sluz,
                TestMode = this.EETConfig.OnlineMode == EETOnlineMode.Test_PlaygroundURL || this.EETConfig.OnlineMode == EETOnlineMode.Test_ProductionURL
            };
            
            return new EETTrzba(trzbaParams);
        }

        private EETResponse SendAndGetResponse(EETData data, bool firstSentDefault)
        {
            try
            {
                // The certificate is loaded again for every send, and the request is signed with
                // it inside the callback.
                var response = WithCertificate(cert => ProvideEmbedded().SendDataToEET(ProvideEETTrzba(cert, data, firstSentDefault)));
                

                if (response != null)
                {
                    GlobalGalviren.ServerManager.LogAction(string.Format("EET: p.c.{0}, FIK:{1}, BKP:{2}", data.porad_cis, response.FIK, response.BKP));

                    if (response.Error != null && response.Error.ErrorType != EEOdpovedChyba.EETErrorType.SuccessWithWarning)
                    {
                        GlobalGalviren.ServerManager.LogAction(string.Format("EET error: {0} ({1})", response.Error.Text, response.Error.ErrorType));
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                // The exception is logged with the bill data and then rethrown, so the bill's
                // EETData is left unchanged.
                GlobalGalviren.HandleException(ex, false, data, data.porad_cis);
                throw;
            }
        }

        /// <summary>
        /// File mode needs both a path and a password, and store mode needs a thumbprint. A missing
        /// setting, a missing file, or a null store lookup all raise the same setup message.
        /// </summary>
        private T WithCertificate<T>(Func<X509Certificate2, T> f)
        {
            if ((EETConfig.CertFromStore == false && string.IsNullOrEmpty(EETConfig.Password)) || (EETConfig.CertFromStore == false && string.IsNullOrEmpty(EETConfig.CertPath))
            || (EETConfig.CertFromStore == true && string.IsNullOrEmpty(EETConfig.CertThumbprint)))
            {
                throw new MessageException(Galviren.Properties.Resources.EETOnlineCertificateSetupIssue);
            }

            X509Certificate2 c = null;
            if (EETConfig.CertFromStore)
            {
                //vrací certifikat s private keyem podle thumbprintu z storu
                c = X509CertUISelect.LoadByThumbprint(EETConfig.CertThumbprint, EETConfig.CertStoreName, EETConfig.CertStoreLocation);
            }
            else
            {
                //vrací certifikat s private keyem reprezentovanem bajty z file systemu
                System.IO.FileInfo certFile = new System.IO.FileInfo(EETConfig.CertPath);
                if (certFile.Exists == false)
                    throw new MessageException(Galviren.Properties.Resources.EETOnlineCertificateSetupIssue);
                // The stored password is decrypted before the PFX file is opened, and the key is
                // loaded as exportable.
                c = new X509Certificate2(certFile.FullName, Galviren.Core.Crypto.Decrypt(EETConfig.Password),  X509KeyStorageFlags.Exportable);
            }
            if (c == null)
            {
                throw new MessageException(Galviren.Properties.Resources.EETOnlineCertificateSetupIssue);
            }
            return f(c);

        }

        #endregion

        public void TestCert()
        {
            // Checks the certificate against the service using its simple name as the Dic. A null
            // response throws a plain Exception, and a real error throws a MessageException with
            // text and code.
            var response = WithCertificate(cert => ProvideEmbedded().TestEET(new EETEmbedded.EETTestArgs { Certificate = cert, Dic = cert.GetNameInfo(X509NameType.SimpleName, false) }));

            if (response == null)
            {
                throw new Exception("Unknown error.");
            }

            if (response.Error != null && response.Error.ErrorType != EEOdpovedChyba.EETErrorType.SuccessWithWarning)
            {
                throw new MessageException(string.Format("{0} ({1})", response.Error.Text, response.Error.Code));
            }
        }
    }
}
