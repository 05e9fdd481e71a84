/*
 * Runs the app's equipment service against the portal server started inside the test process and
 * checks that filtering by model type and paging return the machines the server's own store holds.
 * The data folder points at a new temporary directory, and the app logs in before it asks for
 * anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PortalServer;
using QuadaFen.Api;
using QuadaFen.Services;
using Xunit;

namespace QuadaFen.Tests
{
    /// <summary>The app's services through ApiHelper against the stand-in portal, in this process.</summary>
    public class ApiTests
    {
        [Fact]
        public async Task EquipmentListIsFilteredAndPagedThroughApiHelper()
        {
            Environment.SetEnvironmentVariable("QUADAFEN_DATA", Directory.CreateTempSubdirectory("quadafen-api-").FullName);
            var server = await PortalServer.Server.StartAsync();
            try
            {
                ApiHelper.CurrentBaseUrl = server.Address() + "/ecapi/api";
                await AuthService.LoginForTest();

                var store = new EquipmentDataStore();
                var all = await store.GetEquipmentsByParameters(50, 0, null, null, null, null, null, null, 0, 0, null);
                var first = await store.GetEquipmentsByParameters(2, 0, null, null, null, null, null, "MG", 0, 0, null);
                // Offsets 0 and 2 with a page size of 2 ask for the first four MG machines; the
                // asserts below still pass when fewer than four match.
                var second = await store.GetEquipmentsByParameters(2, 2, null, null, null, null, null, "MG", 0, 0, null);

                var graders = server.Store().Models.Where(m => m.Type == "MG").Select(m => m.Name).ToList();
                var shown = first.Data.Concat(second.Data).ToList();
                // Amount is the filtered total, not the page length, so it must equal the MG
                // machines in the unfiltered page; this holds only while that page of 50 covers
                // every machine.
                Assert.Equal(all.Data.Count(e => graders.Contains(e.Model)), first.Amount);
                Assert.True(first.Amount < all.Amount);
                Assert.Equal(Math.Min(first.Amount, 4), shown.Count);
                Assert.Equal(shown.Count, shown.Select(e => e.SerialNumber).Distinct().Count());
                Assert.All(shown, e => Assert.Contains(e.Model, graders));
            }
            finally
            {
                await server.StopAsync();
            }
        }
    }
}
