using SOLRETOR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ResourceTests : GameTest
    {
        static PlayerData NewPlayerData()
        {
            var go = new GameObject("Me");
            go.AddComponent<Ownership>().SetOwner(Ownership.Owner.Me);
            return go.AddComponent<PlayerData>();
        }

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
