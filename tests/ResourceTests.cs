/*
 * Checks CheckHasEnough against 2 fuel and 5 credits. Exact costs pass, while 2.1 fuel, 1 fuel
 * with a second argument of 3, and null player data each fail.
 */
using SOLRETOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ResourceTests : GameTest
    {
        [Fact]
        public void FractionalCostsNeedTheNextWholeUnit()
        {
            var pd = NewPlayerData();
            pd.Fuel.Add(2, "found");
            pd.Credits = 5;

            Assert.True(new ResourceValueGroup { fuel = 2f, credits = 5f }.CheckHasEnough(pd));
            Assert.False(new ResourceValueGroup { fuel = 2.1f }.CheckHasEnough(pd));
            Assert.False(new ResourceValueGroup { fuel = 1f }.CheckHasEnough(pd, 3f));
            Assert.False(new ResourceValueGroup().CheckHasEnough(null));
            Assert.Empty(errors);
        }
    }
}
