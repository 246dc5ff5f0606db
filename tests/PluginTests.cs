/*
 * Checks that the plug-in assembly presents itself the way Grasshopper lists it. The info object
 * must report the expected name, description, author and a 24-pixel icon. Reflection then finds
 * every concrete GH_Component subclass, builds each one with its parameterless constructor, and
 * keys it by Name.
 */
using System;
using System.Linq;
using FTetWildGrasshopper;
using Grasshopper.Kernel;
using Xunit;

namespace Tetra.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LoadsAsGrasshopperListsIt()
        {
            var info = new FTetWildGrasshopperInfo();
            Assert.Equal("Tetra", info.Name);
            Assert.Contains("tetrahedralization", info.Description);
            Assert.Equal("Jane Roe", info.AuthorName);
            Assert.Equal(24, info.Icon.Width);

            // Grasshopper makes one of each public component class in the plug-in's assembly.
            var components = info.GetType().Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .ToDictionary(c => c.Name);

            // Sorting the keys makes the check independent of reflection order and requires
            // exactly four components.
            Assert.Equal(new[] { "ExportTetra", "MakeTetra", "ShowTetras", "TetraOptions" }, components.Keys.OrderBy(k => k));
            Assert.All(components.Values, c => Assert.Equal("Tetra", c.Category));
            Assert.All(components.Values, c => Assert.NotNull(c.Icon_24x24));
            // Each component is pinned to its panel (Make or Utils) and its exposure tier within
            // that panel.
            Assert.Equal(("Make", GH_Exposure.quarternary), (components["TetraOptions"].SubCategory, components["TetraOptions"].Exposure));
            Assert.Equal(("Make", GH_Exposure.secondary), (components["MakeTetra"].SubCategory, components["MakeTetra"].Exposure));
            Assert.Equal(("Utils", GH_Exposure.secondary), (components["ShowTetras"].SubCategory, components["ShowTetras"].Exposure));
            Assert.Equal(("Utils", GH_Exposure.quarternary), (components["ExportTetra"].SubCategory, components["ExportTetra"].Exposure));
        }
    }
}
