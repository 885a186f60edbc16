/*
 * Holds the card, billing and invoice data for one card payment, posts it as a form to a payment
 * gateway and parses the pipe-delimited reply. Callers fill the object through the Set methods,
 * supply credentials with SetGatewayInfo, then call one of the charging methods. Each charging
 * method sets amount and ChargeMethod and runs AuthorizeNetCharge, which validates the data,
 * builds the field collection and passes it to SendChargeRequest. The card number is split when
 * assigned: the last four characters stay readable and the rest is stored encrypted until
 * FullCardNo rebuilds it. The raw reply is parsed lazily into TransactionResponseList, and that
 * cache is cleared whenever the reply changes.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Net.Sockets;

namespace AlbeDex
{
    public class NSCreditCard : NSCDBClass2
    {
        /// <summary>
        /// Forwards the connection string, table name and id field to the NSCDBClass2 Initialize,
        /// tagged with this type.
        /// </summary>
        public static void Initialize(string connectionString, string tableName, string idField)
        {
            Initialize(typeof(NSCreditCard), connectionString, tableName, idField);
        }

        #region Fields
        /// <summary>
        /// Only the last four characters of the card number; the leading part lives encrypted in
        /// ccNSValidationNo, and both are written through the CardNumber setter.
        /// </summary>
        public string ccNo;
        public string ccNSValidationNo;
        public CardTypes CardType;
        public string CardHolderName;
        /// <summary>
        /// validateInfo accepts 1 to 12 here, and for expYear a four-digit year from the current
        /// year up to 50 years ahead, so a two-digit year such as 27 is rejected.
        /// </summary>
        public int expMonth;
        public int expYear;
        public string CVV2;
        /// <summary>
        /// Besides the charge value, this is the ceiling checked by CapturePriorAuthorization and
        /// Credit, so it must still hold the earlier authorized amount when those run.
        /// </summary>
        public decimal amount;
        public ChargeMethods ChargeMethod;
        public int invoiceNo;
        public string ChargeDescription;
        public DateTime date;

        public string billingFirstName;
        public string billingLastName;
        public string AddressLine;
        public string City;
        public string State;
        public string zipCode;
        public string Country;
        public string phoneNo;
        public string cellPhoneNo;
        /// <summary>
        /// Set by SetGatewayInfo; it selects the test endpoint, adds the x_test_request flag and
        /// makes CapturePriorAuthorization return fixed codes without sending anything.
        /// </summary>
        public bool TestOnly;
        public GatwayTypes GatewayType;

        /// <summary>
        /// Writing through TransResponse instead of this field also drops the parsed cache.
        /// </summary>
        public string transactionResponse;
        public bool Success;
        public string AuthorizationCode;
        /// <summary>
        /// Filled from an approved reply and sent back as x_trans_id by PRIOR_AUTH_CAPTURE, CREDIT
        /// and VOID.
        /// </summary>
        public string TransactionID;
        public int id;

        /// <summary>
        /// Set by validateInfo and SendChargeRequest; the checks that call NSCCommon.ShowError
        /// leave it unchanged.
        /// </summary>
        public string errorMsg = "";

        /// <summary>
        /// Both stay null until SetGatewayInfo runs, and SendChargeRequest refuses to post while
        /// either is null.
        /// </summary>
        private string Login = null;
        private string TransKey = null;
        /// <summary>
        /// Cache behind TransactionResponseList; null means the current reply has not been parsed
        /// yet.
        /// </summary>
        protected List<string> transactionResponseList = null;
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Sentinel that MakeEmpty stores in date to mean no date has been given.
        /// </summary>
        public static DateTime NotSet = new DateTime(2000, 1, 1);
        public NSCreditCard()
        {
            MakeEmpty();
        }
        /// <summary>
        /// Loading by id is done by the NSCDBClass2 Load, not by MakeEmpty.
        /// </summary>
        public NSCreditCard(int id)
        {
            Load(id);
        }

        /// <summary>
        /// CardNumber is assigned through its property, so the split and encryption happen here;
        /// the holder name is cut to 100 characters.
        /// </summary>
        public void SetCardInfo(CardTypes CardType, string CardNumber, string CardHolderName, int expMonth, int expYear, string CVV2)
        {
            this.CardType = CardType;
            this.CardNumber = CardNumber;
            this.CardHolderName = Trim(CardHolderName, 100);
            this.expMonth = expMonth;
            this.expYear = expYear;
            this.CVV2 = CVV2;
        }
        /// <summary>
        /// The two-argument form uses the AuthorizeNet gateway type.
        /// </summary>
        public void SetGatewayInfo(string login, string transKey)
        { SetGatewayInfo(login, transKey, GatwayTypes.AuthorizeNet); }
        public void SetGatewayInfo(string login, string transKey, GatwayTypes gatewayType)
        {
            this.Login = login; this.TransKey = transKey;
            // TestOnly becomes true only when login and key equal the fixed test pair for the
            // chosen gateway type; any other pair is treated as live.
            if (gatewayType == GatwayTypes.AuthorizeNet && login == "YOUR_API_LOGIN_ID" && transKey == "YOUR_TRANSACTION_KEY")
                TestOnly = true;
            else if (gatewayType == GatwayTypes.NaviGate && login == "YOUR_NAVIGATE_TEST_LOGIN" && transKey == "YOUR_NAVIGATE_TEST_KEY")
                TestOnly = true;
            else
                TestOnly = false;
            GatewayType = gatewayType;
        }
        /// <summary>
        /// Splitting with RemoveEmptyEntries collapses runs of spaces, and only the first letter of
        /// each word is upper-cased while the rest is kept. For example "  new   york" becomes "New
        /// York" and "mcDONALD" becomes "McDONALD". A null input throws from Split.
        /// </summary>
        public static string TitleCase(string input)
        {
            char[] charSeparators = new char[] { ' ' };
            string[] result = input.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < result.Length; ++i)
                result[i] = CapitalizeWord(result[i]);
            return string.Join(" ", result);
        }
        /// <summary>
        /// Needs a non-empty word; TitleCase meets this because empty entries are removed before
        /// the call.
        /// </summary>
        public static string CapitalizeWord(string word)
        {
            return word[0].ToString().ToUpper() + word.Substring(1);
        }
        /// <summary>
        /// Names, address, city and state are title-cased, so those arguments must not be null;
        /// zip, country and phone numbers are stored exactly as given.
        /// </summary>
        public void SetBillingInfo(string billingFirstName, string billingLastName, string AddressLine,
                string City, string State, string zipCode, string country, string phoneNo, string cellPhoneNo)
        {
            this.billingFirstName = TitleCase(billingFirstName);
            this.billingLastName = TitleCase(billingLastName);
            this.AddressLine = TitleCase(AddressLine);
            this.City = TitleCase(City);
            this.State = TitleCase(State);
            this.zipCode = zipCode;
            Country = country;
            this.phoneNo = phoneNo;
            this.cellPhoneNo = cellPhoneNo;
        }
        /// <summary>
        /// The description is cut to 255 characters, the same limit validateInfo applies later.
        /// </summary>
        public void SetInvoiceInfo(int invoiceNo, string ChargeDescription, DateTime date)
        {
            this.invoiceNo = invoiceNo;
            this.ChargeDescription = Trim(ChargeDescription, 255);
            this.date = date;
        }
        /// <summary>
        /// Sets only what a card charge needs besides the amount; card type, holder name and
        /// billing names keep their earlier values.
        /// </summary>
        public void SetMinimalInfo(string CardNumber, int expMonth, int expYear, string zipCode, string CVV2)
        {
            this.CardNumber = CardNumber;
            this.expMonth = expMonth;
            this.expYear = expYear;
            this.zipCode = zipCode;
            this.CVV2 = CVV2;
        }

        /// <summary>
        /// Resets card, billing, result and credential state, so SetGatewayInfo must be called
        /// again before the next charge.
        /// </summary>
        public override void MakeEmpty()
        {
            ccNo = ""; ccNSValidationNo = ""; CardType = CardTypes.NotSet; 
            // Assigning "" through CardNumber clears both the visible tail and the encrypted part.
            CardNumber = ""; CardHolderName = "";
            expMonth = 0; expYear = 0; CVV2 = ""; amount = 0;
            ChargeMethod = ChargeMethods.NotSet; invoiceNo = 0; ChargeDescription = ""; date = NotSet;

            billingFirstName = ""; billingLastName = ""; AddressLine = ""; City = ""; State = "";
            zipCode = ""; Country = ""; phoneNo = ""; cellPhoneNo = ""; TestOnly = false; GatewayType = GatwayTypes.AuthorizeNet;
            // Going through the property also clears transactionResponseList, which is nulled
            // again below together with the credentials.
            TransResponse = "";
            AuthorizationCode = ""; TransactionID = "";
            errorMsg = ""; Success = false; id = 0;

            transactionResponseList = null; Login = null; TransKey = null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// These arrays are joined into strings only on first use, by P1, P2 and I1.
        /// </summary>
        static char[] passPhrase = new char[] { 'P', 'A', 'S', 'S', 'P', 'H', 'R', 'A', 'S', 'E' };
        static char[] saltValue = new char[] { 'S', 'A', 'L', 'T', '_', 'K', 'E', 'Y' };
        static string hashAlgorithm = "SHA1";
        static int passwordIterations = 2;
        static char[] initVector = new char[] { 'I', 'V', '_', 'P', 'L', 'A',
                                                'C', 'E', 'H', 'O', 'L', 'D',
                                                'E', 'R', '1', '6' };
        static int keySize = 256;

        /// <summary>
        /// Caches for the joined key strings; "" means not built yet.
        /// </summary>
        static string p1 = "", p2 = "", i1 = "";

        /// <summary>
        /// P1 and P2 join their char arrays and pass the result through NSEncryption.SLMix with a
        /// fixed key, then cache it.
        /// </summary>
        static string P1 { get { if (p1 == "") { string s = ""; for (int i = 0; i < passPhrase.Length; i++) s += passPhrase[i]; p1 = AlbeDex.NSEncryption.SLMix("MIX_KEY_PLACEHOLDER_1", s); } return p1; } }
        static string P2 { get { if (p2 == "") { string s = ""; for (int i = 0; i < saltValue.Length; i++) s += saltValue[i]; p2 = AlbeDex.NSEncryption.SLMix("MIX_KEY_PLACEHOLDER_2", s); } return p2; } }
        /// <summary>
        /// The init vector is joined but, unlike P1 and P2, not mixed.
        /// </summary>
        static string I1 { get { if (i1 == "") { string s = ""; for (int i = 0; i < initVector.Length; i++) s += initVector[i]; i1 = s; } return i1; } }

        /// <summary>
        /// Decrypts the stored leading digits and appends the visible last four to rebuild the
        /// whole number.
        /// </summary>
        public string FullCardNo
        {
            get
            {
                return NSEncryption.Decrypt(ccNSValidationNo, P1, P2, hashAlgorithm, passwordIterations, I1, keySize) + ccNo;
            }
        }
        public string CardNumber 
        {
            get
            {
                return ccNo;
            }
            set
            {
                // Example: "4111111111111111" gives p = 12, so ccNo = "1111" and the first 12
                // characters are encrypted. A value of exactly 4 characters replaces only ccNo and
                // keeps the earlier encrypted part. Values of 1 to 3 characters make p negative,
                // and Substring throws.
                if (value == "")
                { ccNo = ""; ccNSValidationNo = ""; }
                else if (value.Length == 4) ccNo = value;
                else
                {
                    int p = value.Length - 4;
                    ccNo = value.Substring(p);
                    ccNSValidationNo = NSEncryption.Encrypt(value.Substring(0, p), P1, P2, hashAlgorithm, passwordIterations, I1, keySize);
                }
            }
        }
        public string ErrorMsg { get { return errorMsg; } set { errorMsg = value; } }
        public string TransResponse
        {
            get { return transactionResponse; }
            set { transactionResponse = value; transactionResponseList = null; }
        }
        /// <summary>
        /// The reply is parsed on first read after each change and reused until TransResponse is
        /// set again.
        /// </summary>
        public List<string> TransactionResponseList
        {
            get { if (transactionResponseList == null) transactionResponseList = ParseResponse(); return transactionResponseList; }
        }
        public string ResponseReasonText
        {
            // Returns "" when nothing was parsed, which happens for card types ParseResponse
            // skips.
            get { if (TransactionResponseList.Count == 0) return ""; else return TransactionResponseList[(int)ResponseOrder.ResponseReasonText]; }
        }
        public string ChargeMethodName
        {
            get 
            {
                return ChargeMethod.ToString();
            }
        }

        #endregion

        #region Enums
        public enum CardTypes{NotSet, Visa, MasterCard, Discover, AmericanExpress, PayPal, Cash, PayPalAdvanced, Free }
        /// <summary>
        /// ChargeMethodName sends these names verbatim as x_type, so they must match the gateway's
        /// transaction-type values; AuthorizeNetCharge rejects NotSet and CAPTURE_ONLY.
        /// </summary>
        public enum ChargeMethods{NotSet, AUTH_CAPTURE, AUTH_ONLY, CAPTURE_ONLY, CREDIT, PRIOR_AUTH_CAPTURE, VOID }

        /// <summary>
        /// Positions of the fields in the delimited reply, 0 to 39; ParseResponse requires at least
        /// these 40 fields.
        /// </summary>
        public enum ResponseOrder
        {
            ResponseCode, ResponseSubcode, ResponseReasonCode, ResponseReasonText, AuthorizationCode, 
            AVSResponse, TransactionID, InvoiceNumber, Description, Amount, Method, TransactionType, CustomerID, 
            FirstName, LastName, Company, Address, City, State, ZipCode, Country,
            Phone, Fax, Email, ShipToFirstName, ShipToLastName, ShipToCompany, ShipToAddress, 
            ShipToCity, ShipToState, ShipToZIPCode, ShipToCountry, Tax, Duty,
            Freight, TaxExempt, PurchaseOrderNumber, MD5Hash, 
            CardCodeResponse, CardholderAuthenticationVerificationResponse
        }
        #endregion

        #region Charging methods

        /// <returns>true: forward transaction successful, false: forward transaction failed</returns>
        public bool AuthorizeAndCapture(decimal amount)
        {
            this.amount = amount; ChargeMethod = ChargeMethods.AUTH_CAPTURE; return AuthorizeNetCharge();
        }
        /// <returns>true: forward transaction successful, false: forward transaction failed</returns>
        public bool AuthorizeOnly(decimal amount)
        {
            this.amount = amount; ChargeMethod = ChargeMethods.AUTH_ONLY; return AuthorizeNetCharge();
        }
        /// <returns>true: forward transaction successful, false: forward transaction failed</returns>
        public bool CapturePriorAuthorization(decimal newAmount)
        {
            // amount still holds the authorized value here, so a capture may only lower it. In
            // test mode fixed codes are returned and nothing is sent.
            if (newAmount > amount) { NSCCommon.ShowError("new amount is more than the authorization amount.", "CapturePriorAuthorization"); return false; }
            amount = newAmount; ChargeMethod = ChargeMethods.PRIOR_AUTH_CAPTURE;
            if (TestOnly) { Success = true; AuthorizationCode = "1234"; TransactionID = "5678"; return true; }
            return AuthorizeNetCharge();
        }
        /// <returns>true: forward transaction successful, false: forward transaction failed</returns>
        public bool Credit(decimal newAmount)
        {
            id = 0;
            // A refund is bounded by amount in the same way as a capture.
            if (newAmount > amount) { NSCCommon.ShowError("new amount is more than the authorization amount.", "CapturePriorAuthorization"); return false; }
            amount = newAmount; ChargeMethod = ChargeMethods.CREDIT; return AuthorizeNetCharge();
        }
        /// <returns>true: forward transaction successful, false: forward transaction failed</returns>
        public bool Void()
        {
            // amount is left unchanged, and AuthorizeNetCharge still rejects a value of zero or
            // less, so a void needs the earlier positive amount to be present.
            ChargeMethod = ChargeMethods.VOID; return AuthorizeNetCharge();
        }
        
        /// <summary>
        /// Checks card length and expiry, then strips and truncates the billing fields in place
        /// before anything is sent. Because &amp;&amp; binds tighter than ||, the 13-character
        /// minimum applies only to AUTH_CAPTURE and AUTH_ONLY, while the 16-character maximum
        /// applies to every method. FullCardNo is decrypted here for every method.
        /// </summary>
        public bool validateInfo()
        {
            string cardNum = FullCardNo.Replace(" ", "");
            if ((ChargeMethod == ChargeMethods.AUTH_CAPTURE || ChargeMethod == ChargeMethods.AUTH_ONLY) && cardNum.Length < 13 || cardNum.Length > 16)
            { errorMsg = "Invalid card number length."; return false; }
            if (expMonth > 12 || expMonth < 1) { errorMsg = "Invalid expiration month."; return false; }
            if (expYear < DateTime.Today.Year || expYear > DateTime.Today.Year + 50) { errorMsg = "Invalid expiration year."; return false; }
            // With symbol removal only letters, digits and whitespace survive before truncation,
            // so "O'Brien-Smith" becomes "OBrienSmith".
            SetLength(ref ChargeDescription, 255, true);
            SetLength(ref billingFirstName, 50, true);
            SetLength(ref billingLastName, 50, true);
            SetLength(ref AddressLine, 60, true);
            SetLength(ref City, 40, true);
            SetLength(ref State, 40, true);
            SetLength(ref zipCode, 20, true);
            SetLength(ref Country, 60, true);
            // The phone is cut to 25 characters first and then reduced to digits, so "(212)
            // 555-0100" becomes "2125550100".
            SetLength(ref phoneNo, 25, false); phoneNo = RemoveExceptNo(phoneNo);
            return true;
        }

        /// <summary>
        /// s must not be null; Length throws on null.
        /// </summary>
        private void SetLength(ref string s, int maxLen, bool removeSymbols)
        {
            if (removeSymbols)
                s = RemoveSymbol(s);
            if (s.Length > maxLen)
                s = s.Substring(0, maxLen);
        }
        private string RemoveSymbol(string s)
        {
            StringBuilder res = new StringBuilder();
            foreach (char ch in s)
                if (char.IsLetterOrDigit(ch) || char.IsWhiteSpace(ch))
                    res.Append(ch);
            return res.ToString();
        }
        private string RemoveExceptNo(string s)
        {
            StringBuilder res = new StringBuilder();
            foreach (char ch in s)
                if (char.IsDigit(ch))
                    res.Append(ch);
            return res.ToString();
        }

        /// <summary>
        /// Adds credentials and the reply-format fields, posts the form and stores the reply. A
        /// true result means only that the exchange finished; approval is reported in Success,
        /// which needs the first reply field to be "1".
        /// </summary>
        private bool SendChargeRequest(NameValueCollection chargeFields)
        {
            if (Login == null || TransKey == null)
            { errorMsg = "Call SetGateway info."; Success = false; return false; }
            string url = "";
            // NaviGate has a single endpoint, while other gateway types pick the test or live
            // endpoint from TestOnly.
            if (GatewayType == GatwayTypes.NaviGate)
            {
                url = "https://gateway.merchantplus.com/cgi-bin/PAWebClient.cgi";
            }
            else
            {
                url = "https://test.authorize.net/gateway/transact.dll";
                if (!TestOnly) url = "https://secure.authorize.net/gateway/transact.dll";
            }

            NameValueCollection myQueryStringCollection = new NameValueCollection();
            WebClient cl = new WebClient();

            Uri proxy = null;
            // When a proxy is configured, it becomes the process-wide default proxy with the
            // configured credentials, and local addresses bypass it.
            if (NSCreditCardSettings.WebProxy != "")
                proxy = new Uri(NSCreditCardSettings.WebProxy);
            string[] proxyByPass = null;
            ICredentials proxyCred = new NetworkCredential(
                NSCreditCardSettings.WebProxyUserName, NSCreditCardSettings.WebProxyPassword, NSCreditCardSettings.WebProxyDomain);
            if (NSCreditCardSettings.WebProxy.Trim() != "")
                GlobalProxySelection.Select = new WebProxy(proxy, true, proxyByPass, proxyCred);

            myQueryStringCollection.Add(chargeFields);
            myQueryStringCollection.Add("x_login", Login);
            myQueryStringCollection.Add("x_tran_key", TransKey);
            if (TestOnly) myQueryStringCollection.Add("x_test_request", "TRUE");

            // These ask for fields separated by '|' and wrapped in '"', which is the format
            // ParseResponse splits.
            myQueryStringCollection.Add("x_version", "3.1");
            myQueryStringCollection.Add("x_delim_data", "TRUE");
            myQueryStringCollection.Add("x_delim_char", "|");
            myQueryStringCollection.Add("x_encap_char", "\"");
            myQueryStringCollection.Add("x_relay_response", "FALSE");

            // Clearing the reply first means a failed post leaves no stale reply or parsed list
            // behind.
            TransResponse = "";

            try
            {
                Byte[] b = cl.UploadValues(url, "POST", myQueryStringCollection);
                StringBuilder s = new StringBuilder();
                // Each byte becomes one char, so the reply is read as single-byte characters.
                foreach (Byte bb in b)
                {
                    Char c = (Char)bb;
                    s.Append(c);
                }
                TransResponse = s.ToString();
            }
            catch (WebException e)
            {
                string response = "";
                // Reads the error body if the server sent one; when there is no response stream
                // the text stays empty.
                try { response = new StreamReader(e.Response.GetResponseStream()).ReadToEnd(); }
                catch { }

                errorMsg = "Response: " + response + " , Exception: " + e.ToString();
                Success = false;
                return false;
            }
            catch (Exception e)
            {
                errorMsg = e.ToString();
                Success = false;
                return false;
            }

            // Reading TransactionResponseList can throw from ParseResponse when the reply has
            // fewer than 40 fields, and that exception is not caught here, so it reaches the
            // caller of the charging method.
            Success = TransactionResponseList.Count > 0 && TransactionResponseList[0] == "1";
            if (Success)
            {
                AuthorizationCode = TransactionResponseList[(int)ResponseOrder.AuthorizationCode];
                TransactionID = TransactionResponseList[(int)ResponseOrder.TransactionID];
            }
            return true;
        }

        /// <summary>
        /// Order matters: validateInfo normalizes the fields that are copied into the request, and
        /// the method and amount checks return early with Success still false.
        /// </summary>
        private bool AuthorizeNetCharge()
        {
            Success = false;
            if (!validateInfo()) return false;
            if (ChargeMethod == ChargeMethods.CAPTURE_ONLY || ChargeMethod == ChargeMethods.NotSet)
            { NSCCommon.ShowError("Invalid charge method: " + ChargeMethod.ToString(), "AuthorizeNetCharge"); return false; }
            if (amount <= 0)
            { NSCCommon.ShowError("Invalid amount: " + amount.ToString(), "AuthorizeNetCharge"); return false; }

            NameValueCollection myQueryStringCollection = new NameValueCollection();

            myQueryStringCollection.Add("x_method", "CC");
            myQueryStringCollection.Add("x_type", ChargeMethodName);
            // The invariant culture keeps '.' as the separator, so 12.5 is sent as "12.5" under
            // any locale.
            myQueryStringCollection.Add("x_amount", amount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            myQueryStringCollection.Add("x_card_num", FullCardNo);
            if (CVV2.Trim() != "") myQueryStringCollection.Add("x_card_code", CVV2);

            string sMonth = expMonth.ToString(); // month
            // These methods act on an earlier transaction, which the gateway finds by its id.
            if (ChargeMethod == ChargeMethods.PRIOR_AUTH_CAPTURE
                || ChargeMethod == ChargeMethods.CREDIT ||
                ChargeMethod == ChargeMethods.VOID)
               myQueryStringCollection.Add("x_trans_id", TransactionID);

            // Pads the month to two digits, so month 3 with year 2027 gives "032027".
            if (sMonth.Length < 2) sMonth = "0" + sMonth;

            myQueryStringCollection.Add("x_exp_date", sMonth + expYear.ToString());    // mmyyyy format

            if (invoiceNo != 0) myQueryStringCollection.Add("x_invoice_num", invoiceNo.ToString());
            // Empty optional fields are left out of the request entirely.
            if (ChargeDescription.Trim() != "") myQueryStringCollection.Add("x_description", ChargeDescription.Trim());

            if (billingFirstName.Trim() != "")
                myQueryStringCollection.Add("x_first_name", billingFirstName.Trim());

            if (billingLastName.Trim() != "")
                myQueryStringCollection.Add("x_last_name", billingLastName.Trim());

            if (AddressLine.Trim() != "") myQueryStringCollection.Add("x_address", AddressLine.Trim());
            if (City.Trim() != "") myQueryStringCollection.Add("x_city", City.Trim());
            if (State.Trim() != "") myQueryStringCollection.Add("x_state", State.Trim());

            if (Country.Trim() != "") myQueryStringCollection.Add("x_country", Country.Trim());
            if (zipCode.Trim() != "") myQueryStringCollection.Add("x_zip", zipCode.Trim());
            if (phoneNo.Trim() != "") myQueryStringCollection.Add("x_phone", phoneNo.Trim());

            // The return value is ignored because SendChargeRequest records the outcome in
            // Success.
            SendChargeRequest(myQueryStringCollection);

            return Success;
        }
        /// <summary>
        /// Returns an empty list for card types other than the four card brands, so for those types
        /// Success stays false. Otherwise it splits on '|' outside quotes, where a quote preceded
        /// by a backslash does not toggle quoting, and strips '"' from each field. For example
        /// "1"|"1"|"1"|"This transaction has been approved." yields 1, 1, 1 and the text. Fewer
        /// than 40 fields throws.
        /// </summary>
        private List<string> ParseResponse()
        {
            List<string> res = new List<string>();
            if (CardType != CardTypes.AmericanExpress && CardType != CardTypes.Discover && CardType != CardTypes.MasterCard && CardType != CardTypes.Visa) return res; 

            bool insideQoute = false;
            int lastPos = 0;
            for (int i = 0; i < TransResponse.Length; ++i )
            {
                if (TransResponse[i] == '"' && (i == 0 || TransResponse[i - 1] != '\\'))
                    insideQoute = !insideQoute;
                else if (TransResponse[i] == '|' && !insideQoute)
                {
                    res.Add(TransResponse.Substring(lastPos, i - lastPos).Trim('"'));
                    lastPos = i + 1;
                }
            }
            res.Add(TransResponse.Substring(lastPos).Trim('"'));
            if (res.Count < 40)
                throw new Exception("Invalid response fron gateway: " + transactionResponse);
            return res;
        }

        /// <summary>
        /// Cuts s to at most len characters; s must not be null.
        /// </summary>
        private string Trim(string s, int len)
        {
            if (s.Length > len)
                return s.Substring(0, len);
            else return s;
        }
        #endregion
    }
}
