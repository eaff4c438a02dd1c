/*
 * Builds an area whose DAPs sit both on a building's floor and on an area-level floor, then checks
 * that Area.Contains finds them by hex RPN text or by number through both paths, and that a
 * building reports the floor of its DAP.
 */
using IPDect.DrawingObjectsLibrary;
using Xunit;

namespace IPDect.Tests
{
    public class DrawingObjectsTests
    {
        public DrawingObjectsTests()
        {
            Library.Start();
        }

        [Fact]
        public void AreaFindsTheDapsOfItsBuildingsAndFloors()
        {
            Area area = new Area();
            Building building = new Building("North");
            area.Buildings.Add(building);
            Floor floor = new Floor(2);
            building.Floors.Add(floor);
            floor.Daps.Add(new Dap(0x1A, 10, 20));
            area.Floors.Add(new Floor(0));
            area.Floors[0].Daps.Add(new Dap(0x1B));

            Assert.True(area.Contains("1A"));
            Assert.True(area.Contains(0x1B));
            Assert.False(area.Contains(0x1C));
            // Text that is not hex gives false rather than an exception.
            Assert.False(area.Contains("zz"));
            Assert.Equal(2, building.DapOnFloor(0x1A));
        }
    }
}
