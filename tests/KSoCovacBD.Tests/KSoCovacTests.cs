/*
 * Checks that calling KSoCovac before Set_Appserver fails as a COMException whose message names
 * System.NullReferenceException.
 */
using System.Runtime.InteropServices;
using KSoCovacBD;
using Xunit;

namespace KSoCovacBD.Tests
{
    public class KSoCovacTests
    {
        [Fact]
        public void CallBeforeSetAppserverFailsAsWrappedNullReference()
        {
            var ks = new KSoCovac();
            var e = Assert.Throws<COMException>(() => ks.AS_GetProviderNames());
            Assert.Contains("System.NullReferenceException", e.Message);
            ks.Dispose();
        }
    }
}
