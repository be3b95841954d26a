using SOLRETOR;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class StarmapTests : GameTest
    {
        [Fact]
        public void WarpLineWithoutARouteIsRemoved()
        {
            var prefab = new GameObject("Warp line");
            prefab.SetActive(false);
            new GameObject("Visual settings").AddComponent<VisualSettings>().warpLinePrefab = prefab.AddComponent<WarpLine>();
            var sector = new GameObject("Sector").AddComponent<Sector>();
            sector.warpLinesContainer = new GameObject("Warp lines").transform;
            var oldLine = new GameObject("Old line");
            oldLine.SetActive(false);
            oldLine.AddComponent<WarpLine>();
            oldLine.transform.SetParent(sector.warpLinesContainer);
            RunFrames(1);

            sector.UpdateWarpLineVisuals();
            RunFrames(1);

            Assert.Equal(0, sector.warpLinesContainer.childCount);
            Assert.Empty(errors);
        }

        [Fact]
        public void WarpLineIsPlacedOnTheStarNearerTheFleet()
        {
            var a = new GameObject("A").AddComponent<Star>();
            var b = new GameObject("B").AddComponent<Star>();
            b.transform.position = new Vector3(10f, 0f, 0f);
            new GameObject("Player fleet").AddComponent<PlayerFleet>().transform.position = new Vector3(9f, 0f, 0f);

            var line = new GameObject("Warp line").AddComponent<WarpLine>();
            line.normal = new GameObject("Normal").AddComponent<LineRendererEndpoints>();
            line.highlighted = new GameObject("Highlighted").AddComponent<LineRendererEndpoints>();
            line.SetStartAndEnd(a, b);

            Assert.Equal(b.gameObject, line.normal.start);
            Assert.Equal(10f, line.transform.position.x, 3);
            Assert.Empty(errors);
        }
    }
}
