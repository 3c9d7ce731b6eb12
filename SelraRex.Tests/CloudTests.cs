/*
 * Tests of cloud delivery, run through Machine.Run and checked against the program's log and the
 * JSON the cloud side stores for each tenant and computer. A tenant exists once New_Tenant has
 * made its folder. A "paid" file in that folder turns the ping answer from an expired subscription
 * into OK. Deleting the tenant's CA file under ca makes the server issue a new CA, so the
 * installed client certificate no longer matches. Later runs on the same Machine keep the
 * certificate that earlier runs enrolled.
 */
using System;
using System.IO;
using Xunit;

namespace SelraRex.Tests
{
    public class CloudTests
    {
        [Fact]
        public void Cloud_enrols_pings_and_delivers_then_recovers_the_tenant_from_the_certificate()
        {
            var m = SoftwareTests.Software_Machine();
            string tenant = Machine.New_Tenant();
            // The /CLOUD value carries the tenant and a second GUID after a comma. This tenant has
            // no "paid" file, so the ping reports an expired subscription and delivery goes on
            // anyway.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/CLOUD=" + tenant + "," + Guid.NewGuid(), "/SW"));
            Assert.Contains("Import cloud client certificate OK", m.Log);
            Assert.Contains("Cloud ping failed - Subscription Expired", m.Log);
            Assert.Contains("Cloud ping failed - Continuing data delivery", m.Log);
            string posted = m.Cloud_Posted(tenant, "INV_SW");
            Assert.Contains("Zeta Tool", posted);
            Assert.Contains("TelnetClient", posted);

            // Deleting the stored JSON proves that the second post is new. The run without /CLOUD
            // must take the tenant from the installed certificate, and it must not request another
            // one.
            File.Delete(Path.Combine(Machine.Servers, "cloud", tenant, m.ComputerName, "inv_sw.json"));
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            Assert.DoesNotContain("Request cloud client certificate", m.Log);
            Assert.Contains("Alpha 32", m.Cloud_Posted(tenant, "INV_SW"));
        }

        [Fact]
        public void Ping_answers_decide_between_delivery_and_a_new_certificate()
        {
            var m = new Machine();
            // An invalid tenant is logged in upper case and stops before any certificate request,
            // yet the run still exits 0.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/CLOUD=not-a-guid"));
            Assert.Contains("Tenant ID: NOT-A-GUID not valid", m.Log);
            Assert.DoesNotContain("Request cloud client certificate", m.Log);

            string tenant = Machine.New_Tenant();
            File.WriteAllText(Path.Combine(Machine.Servers, "cloud", tenant, "paid"), "");
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/CLOUD=" + tenant));
            Assert.Contains("Cloud ping answer: Cloud Subscription OK", m.Log);
            Assert.DoesNotContain("Cloud ping failed", m.Log);

            // The tenant's CA made anew: the installed certificate passes here but not there.
            File.Delete(Path.Combine(Machine.Servers, "ca", "SOLMEREN-Deploy-" + tenant + ".pem"));
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/CLOUD=" + tenant + "," + Guid.NewGuid()));
            Assert.Contains("Cloud ping failed - Invalid certificate", m.Log);
            Assert.Contains("Deleting cloud certificate", m.Log);
            Assert.Contains("Import cloud client certificate OK", m.Log);
            // The local check still accepts the installed certificate, so its not-found message
            // must be absent: only the ping's answer leads to deleting and re-enrolling.
            Assert.DoesNotContain("Cloud certificate not found or not valid: " + tenant, m.Log);
        }
    }
}
