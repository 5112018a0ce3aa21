/*
 * Checks two licensing library calls: a web store purchase with activation must report zero bought
 * without invoking its callback, and the engine's serial activation must throw a COMException with
 * a checked message and error code.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Obratia.Commerce.EmbeddedWebStoreDotNet35;
using Obratia.Soa.License.eSellerate;
using Xunit;

namespace Obratia.Tests
{
    public class LicensingLibraryTests
    {
        [Fact]
        public void PurchaseAnswersUnpaid()
        {
            bool calledBack = false;
            using (WebStore store = new WebStore())
            {
                int bought = store.PurchaseWithActivation("Episode", new List<string> { "PE6X0000000000000000000000000000" }, "7.0.0", "Episode.PreferencePane.Windows",
                    (ref List<string> keys) => { calledBack = true; return 0; });
                Assert.Equal(0, bought);
            }
            // Checked after the store is disposed, so a callback arriving late would still fail
            // the test.
            Assert.False(calledBack);
        }

        [Fact]
        public void EngineRefusesActivationWithMappedMessage()
        {
            using (eWeb engine = new eWeb())
            {
                COMException e = Assert.Throws<COMException>(() => engine.ActivateSerialNumber(eWeb.ObratiaID, "ACTIVATION_ID", "PE6X0000000000000000000000000000", AskToConnect.FALSE));
                Assert.Equal("Activation request denied.", e.Message);
                // The constant exceeds int.MaxValue, so unchecked keeps its bit pattern as the
                // negative int that ErrorCode holds.
                Assert.Equal(unchecked((int)0xE0A25012), e.ErrorCode);
            }
        }
    }
}
