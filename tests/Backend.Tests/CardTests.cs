/*
 * Exercises NSCreditCard against a local HTTP gateway that card requests reach as the web proxy.
 * Tests switch the gateway between decline and approve by requesting a mode path, then charge,
 * void, validate and store cards and check the parsed gateway response. NewCard builds a fully
 * filled card, so each test varies only the number, the expiry year or the gateway mode.
 * NSCreditCard.Initialize is called first in each test: with an empty connection string where
 * nothing is stored, and with a real table where the charge is saved.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using AlbeDex;
using Xunit;

namespace Backend.Tests
{
    public class CardTests
    {
        /// <summary>The card gateway stand-in that tests/run.sh starts, reached as the web proxy.</summary>
        const string Gateway = "http://127.0.0.1:14340";

        public CardTests()
        {
            NSCCommon.DontShowErrors = true;
            // Every card request goes through this address as its proxy, so the local gateway
            // answers all of them.
            NSCreditCardSettings.WebProxy = Gateway;
        }

        static NSCreditCard NewCard(string number, int expYear)
        {
            NSCreditCard card = new NSCreditCard();
            // Expiry month 11 and CVV 123 are fixed here. Only the number and the year vary, so a
            // year before the current one makes the card expired.
            card.SetCardInfo(NSCreditCard.CardTypes.Visa, number, "Sara Ahmadi", 11, expYear, "123");
            card.SetGatewayInfo(NSCreditCardSettings.Login, NSCreditCardSettings.TransKey);
            card.SetBillingInfo("sara", "ahmadi", "12 azadi st.", "tehran", "tehran", "14155", "IR", "+98 (21) 555-1234", "");
            card.SetInvoiceInfo(42, "Annual licence", new DateTime(2026, 12, 13));
            return card;
        }

        static void Gateway_(string mode)
        {
            WebClient c = new WebClient();
            // With Proxy set to null, this control request goes straight to the gateway address
            // instead of through any proxy.
            c.Proxy = null;
            c.DownloadString(Gateway + "/" + mode);
        }

        [Fact]
        public void L17_ChargesAreDeclinedUntilTheGatewayIsSetToApprove()
        {
            NSCreditCard.Initialize("", "dbCreditCards", "id");
            // Decline is set first, so the test does not depend on the mode another test left
            // behind.
            Gateway_("decline");
            NSCreditCard card = NewCard("4111 1111 1111 1111", DateTime.Today.Year + 2);
            Assert.False(card.AuthorizeAndCapture(10.5m));
            Assert.Equal("This transaction has been declined by the card gateway stand-in.", card.ResponseReasonText);
            // The declined charge comes back with 2 in the first field of the parsed response
            // list.
            Assert.Equal("2", card.TransactionResponseList[0]);

            // A card of no brand, as SetMinimalInfo leaves it, is charged with no exception.
            NSCreditCard minimal = new NSCreditCard();
            minimal.SetMinimalInfo("4111111111111111", 11, DateTime.Today.Year + 2, "14155", "123");
            minimal.SetGatewayInfo(NSCreditCardSettings.Login, NSCreditCardSettings.TransKey);
            // Still declined, since the gateway is in decline mode. What this shows is that a
            // brandless card is sent without throwing.
            Assert.False(minimal.AuthorizeAndCapture(5));
            try
            {
                Gateway_("approve");
                // Under the program's Farsi culture the amount still goes with a decimal point.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // fa-IR is set only around the charge and restored in finally, so later assertions
                // and other tests run under the original culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fa-IR");
                try { Assert.True(card.AuthorizeAndCapture(10.5m)); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }
                // The amount is read back from the response. 10.5m must appear as 10.5, not with
                // the Farsi separator.
                Assert.Equal("10.5", card.TransactionResponseList[(int)NSCreditCard.ResponseOrder.Amount]);
                // The phone given as +98 (21) 555-1234 comes back with only its digits:
                // 98215551234.
                Assert.Equal("98215551234", card.TransactionResponseList[(int)NSCreditCard.ResponseOrder.Phone]);
                Assert.NotEqual("", card.AuthorizationCode);
                string transaction = card.TransactionID;
                Assert.NotEqual("", transaction);
                Assert.True(card.Void());
                // Voiding gives the card a new transaction id that replaces the charge's id.
                Assert.NotEqual(transaction, card.TransactionID);
            }
            finally
            {
                // Decline is restored even when an assertion fails, so other tests start from a
                // declining gateway.
                Gateway_("decline");
            }
        }

        [Fact]
        public void L17_InvalidCardDataIsRefusedWithoutSending()
        {
            NSCreditCard.Initialize("", "dbCreditCards", "id");
            NSCreditCard shortNumber = NewCard("4111 1111", DateTime.Today.Year + 2);
            // A number too short is refused before any request is made, which is why TransResponse
            // stays empty.
            Assert.False(shortNumber.AuthorizeOnly(5));
            Assert.Equal("Invalid card number length.", shortNumber.ErrorMsg);
            Assert.Equal("", shortNumber.TransResponse);

            NSCreditCard expired = NewCard("4111111111111111", DateTime.Today.Year - 1);
            // An expiry year before the current one is refused in the same way, with nothing sent.
            Assert.False(expired.AuthorizeAndCapture(5));
            Assert.Equal("Invalid expiration year.", expired.ErrorMsg);
            Assert.Equal("", expired.TransResponse);
        }

        [Fact]
        public void L17_ChargeIsStoredWithTheCardNumberEncrypted()
        {
            string cs = Server.ConnectionString(Server.NewCompany("Cards"));
            // ccNo is only four characters wide, so the full number can only come back through
            // another column.
            NSCCommon.RunSqlNonQuery(cs, @"CREATE TABLE dbCreditCards (id int IDENTITY(1,1) PRIMARY KEY, ccNo nvarchar(4), ccNSValidationNo nvarchar(200),
                CardType int, CardHolderName nvarchar(100), expMonth int, expYear int, CVV2 nvarchar(4), amount decimal(18, 2), ChargeMethod int,
                invoiceNo int, ChargeDescription nvarchar(255), date datetime, billingFirstName nvarchar(50), billingLastName nvarchar(50),
                AddressLine nvarchar(60), City nvarchar(40), State nvarchar(40), zipCode nvarchar(20), Country nvarchar(60), phoneNo nvarchar(25),
                cellPhoneNo nvarchar(25), TestOnly bit, GatewayType int, transactionResponse nvarchar(1000), Success bit,
                AuthorizationCode nvarchar(50), TransactionID nvarchar(50), errorMsg nvarchar(1000))");
            NSCreditCard.Initialize(cs, "dbCreditCards", "id");
            NSCreditCard card = NewCard("5500000000000004", DateTime.Today.Year + 3);
            // The charge is declined but is still saved together with its response.
            Assert.False(card.AuthorizeAndCapture(99.95m));
            Assert.True(card.Save());

            NSCreditCard loaded = new NSCreditCard(card.id);
            // The stored validation field must not contain the number's first twelve digits in
            // clear text, yet FullCardNo rebuilds all sixteen on load.
            Assert.DoesNotContain("550000000000", loaded.ccNSValidationNo);
            Assert.Equal("5500000000000004", loaded.FullCardNo);
            Assert.Equal(99.95m, loaded.amount);
            Assert.Equal(NSCreditCard.ChargeMethods.AUTH_CAPTURE, loaded.ChargeMethod);
            Assert.Equal("This transaction has been declined by the card gateway stand-in.", loaded.ResponseReasonText);
        }
    }
}
