/*
 * bUnit tests of the CodeReader component as it appears inside the Pickup and Deposit pages. Each
 * test seeds a material with external code 1001 and a remnant holding 5 pieces. It then types a
 * label code into the reader's input and checks both the markup and the database. TestDb supplies
 * the RDataService that the pages resolve from the services.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using REMAN.Components;
using REMAN.Components.Pages;
using TALMEVEX.Data.DbModels;
using Xunit;

namespace REMAN.Tests
{
    public class CodeReaderTests : BunitContext
    {
        private readonly TestDb db = new TestDb();
        private readonly RemnantsModel remnant;

        public CodeReaderTests()
        {
            Services.AddSingleton(db.Service);
            AddAuthorization();
            // A 500x300 remnant with 5 pieces. Its thickness comes from the material (3), which
            // produces the 500.000x300.000x3.000 text the scan test expects.
            remnant = db.AddRemnant(db.AddMaterial(1001), 500, 300, 5);
        }

        protected override void Dispose(bool disposing)
        {
            // bUnit is disposed first, so no component is still using the database when its folder
            // is deleted.
            base.Dispose(disposing);
            db.Dispose();
        }

        private IRenderedComponent<CodeReader> Scan<TPage>(string code) where TPage : class, IComponent
        {
            var reader = Render<TPage>().FindComponent<CodeReader>();
            // OnInitializedAsync awaits: the input's handler is bound on the second render
            reader.WaitForState(() => reader.RenderCount >= 2);
            reader.Find("input").Change(code);
            return reader;
        }

        [Fact]
        public void Scan_ShowsMaterialOrError()
        {
            var reader = Scan<Pickup>(remnant.RemDtmx);
            Assert.Contains("<b>1001</b> Sheet 1001", reader.Markup);
            Assert.Contains("500.000x300.000x3.000", reader.Markup);
            Assert.Contains("Confirm Pick/Deposit", reader.Markup);

            // An unknown id and an empty code must each show the error and hide the green confirm
            // button.
            foreach (string code in new[] { "999", "" })
            {
                reader.Find("input").Change(code);
                Assert.Contains($"Error: code {code} not valid / not found", reader.Markup);
                Assert.Empty(reader.FindAll("button.btn-success"));
            }
        }

        [Fact]
        public void Reset_ClearsForm()
        {
            var reader = Scan<Pickup>(remnant.RemDtmx);
            reader.Find("button.btn-primary").Click();
            reader.WaitForAssertion(() => Assert.Empty(reader.FindAll(".alert, button.btn-success")));
        }

        [Theory]
        [InlineData(typeof(Pickup), -1, "Pick/Deposit")]
        [InlineData(typeof(Deposit), 1, "Deposit")]
        public void Confirm_MovesOnePiece(Type page, int delta, string title)
        {
            // Scan takes the page as a generic argument, so the Type from the theory data is
            // mapped to it by hand.
            var reader = page == typeof(Pickup) ? Scan<Pickup>(remnant.RemDtmx) : Scan<Deposit>(remnant.RemDtmx);

            reader.Find("button.btn-success").Click();

            reader.WaitForAssertion(() => Assert.Contains($"Operation Confirmed!</h4><b>{delta} x 1001</b>", reader.Markup));
            Assert.Equal(title, reader.Find("h2").TextContent);
            // Pickup takes one piece (5 - 1 = 4) and Deposit adds one (5 + 1 = 6). A single MovMag
            // row stores the same signed delta under user N.A.
            Assert.Equal(5 + delta, db.QtyOf(remnant.RemnID));
            using var ctx = db.Context();
            var mov = Assert.Single(ctx.DbSetMovMag);
            Assert.Equal((delta, "N.A."), (mov.QtyRec, mov.UserId));
            // the form clears itself after 3 s
            reader.WaitForAssertion(() => Assert.DoesNotContain("Operation Confirmed!", reader.Markup), TimeSpan.FromSeconds(6));
        }

        [Fact]
        public void Confirm_PickupWithNoStock_ShowsError()
        {
            // With zero stock a pickup would go below zero, so the test expects "not moved" and a
            // quantity still at 0.
            var empty = db.AddRemnant(db.AddMaterial(1002), 400, 300, 0);
            var reader = Scan<Pickup>(empty.RemDtmx);

            reader.Find("button.btn-success").Click();

            reader.WaitForAssertion(() => Assert.Contains($"Error: code {empty.RemDtmx} not moved", reader.Markup));
            Assert.DoesNotContain("Operation Confirmed!", reader.Markup);
            Assert.Equal(0, db.QtyOf(empty.RemnID));
        }
    }
}
