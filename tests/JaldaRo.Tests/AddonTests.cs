/*
 * Tests AddonService through its own calls. It saves two addons, edits and toggles one, then
 * deletes it, and reads each step back through GetAll or GetActive. The constructor calls StartUp
 * before each test.
 */
using JaldaRo.Services;

namespace JaldaRo.Tests;

public class AddonTests : TestPlace
{
    public AddonTests() => StartUp();

    [Fact]
    public void AddonsAreSavedEditedToggledAndDeleted()
    {
        AddonService.Save(new Addon { AddonName = "Extra Cheese", Price = 150m });
        AddonService.Save(new Addon { AddonName = "Dip", Price = 50m });
        var cheese = AddonService.GetAll().Single(a => a.AddonName == "Extra Cheese");
        Assert.True(cheese.IsActive);

        cheese.Price = 180m;
        AddonService.Save(cheese);
        // A newly saved addon starts active, so this first toggle deactivates the edited cheese
        // and the second toggle below makes it active again.
        AddonService.ToggleActive(cheese.AddonId);

        Assert.Equal(new[] { "Dip" }, AddonService.GetActive().Select(a => a.AddonName));
        var edited = AddonService.GetAll().Single(a => a.AddonId == cheese.AddonId);
        Assert.Equal((180m, false), (edited.Price, edited.IsActive));

        AddonService.ToggleActive(cheese.AddonId);
        Assert.Equal(2, AddonService.GetActive().Count);

        AddonService.Delete(cheese.AddonId);
        Assert.Equal("Dip", Assert.Single(AddonService.GetAll()).AddonName);
    }
}
