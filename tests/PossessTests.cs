/*
 * Tests what the plugin adds to possessing a unit. Possessor builds a possess camera ability with
 * a minimal UI: an 800 by 600 root and two 64-pixel icons at y 100. The tests read the magazine
 * labels the plugin adds under that UI, whose names start with TAQoL_. HealthBar stores a bar in
 * the unit's private UI field, and the tests check that the bar is hidden while the unit is
 * possessed and later set back to its earlier state.
 */
using System.Linq;
using Landfall.TABS;
using TMPro;
using UnityEngine;
using Xunit;

public class PossessTests : GameTest
{
    private CameraAbilityPossessUI _ui;

    private static GameObject Rect(string name, Transform parent, Vector3 position, Vector2 size)
    {
        // Passing RectTransform to the constructor gives the object a rect transform at creation,
        // which the cast on sizeDelta relies on.
        GameObject rect = new GameObject(name, typeof(RectTransform));
        rect.transform.SetParent(parent);
        rect.transform.position = position;
        ((RectTransform)rect.transform).sizeDelta = size;
        return rect;
    }

    private CameraAbilityPossess Possessor()
    {
        GameObject root = Rect("PossessUI", null, new Vector3(400f, 300f, 0f), new Vector2(800f, 600f));
        _ui = root.AddComponent<CameraAbilityPossessUI>();
        _ui.UI = root;
        _ui.leftW = Rect("LeftIcon", root.transform, new Vector3(200f, 100f, 0f), new Vector2(64f, 64f));
        _ui.rightW = Rect("RightIcon", root.transform, new Vector3(600f, 100f, 0f), new Vector2(64f, 64f));
        // This existing text plus the plugin's two labels is why exactly three texts are expected
        // later.
        _ui.rightT = Child(_ui, "RightText").AddComponent<TextMeshProUGUI>();
        CameraAbilityPossess possess = new GameObject("Camera").AddComponent<CameraAbilityPossess>();
        Set(possess, "possessUI", _ui);
        return possess;
    }

    private static GameObject HealthBar(Unit unit)
    {
        GameObject bar = Child(unit, "HealthBar");
        // The bar is stored in the unit's private UI field, which is the object the possess code
        // hides and shows.
        Set(unit, "m_unitUI", bar.AddComponent<CanvasRenderer>());
        return bar;
    }

    private TextMeshProUGUI Label(string side)
    {
        // Single fails on zero or several matches, so this also checks that one label per side is
        // made.
        return _ui.GetComponentsInChildren<TextMeshProUGUI>(true).Single(label => label.name == "TAQoL_" + side + "MagazineText");
    }

    [Fact]
    public void HudShowsMagazineAndReloadCountdownBesideTheIcon()
    {
        CameraAbilityPossess possess = Possessor();
        Unit unit = NewUnit("UNIT_GUNNER");
        WeaponHandler weapons = unit.gameObject.AddComponent<WeaponHandler>();
        RangeWeapon gun = Child(unit, "Gun").AddComponent<RangeWeapon>();
        gun.magSize = 10;
        gun.reloadTime = 2.5f;
        weapons.rightWeapon = gun;
        RangeWeapon bow = Child(unit, "Bow").AddComponent<RangeWeapon>();
        weapons.leftWeapon = bow;
        possess.EnterUnit(unit);
        possess.UpdateUnitUI();

        TextMeshProUGUI right = Label("Right");
        Assert.True(right.gameObject.activeSelf);
        Assert.Equal("Magazine: 10/10", right.text);
        Vector3[] icon = new Vector3[4], label = new Vector3[4];
        ((RectTransform)_ui.rightW.transform).GetWorldCorners(icon);
        right.rectTransform.GetWorldCorners(label);
        // Corner 3 is the icon's bottom right and corner 0 the label's bottom left. With the icon
        // at x 600 and 64 wide, that is 632 + 8 = 640.
        Assert.Equal(icon[3].x + 8f, label[0].x, 3);
        // The mean of the bottom-left and top-left y is the label's vertical centre, which must
        // line up with the icons' y of 100.
        Assert.Equal(100f, (label[0].y + label[1].y) / 2f, 3);
        Assert.False(Label("Left").gameObject.activeSelf);

        for (int shot = 0; shot < 10; shot++)
            gun.Shoot();
        // Ten shots empty the 10-round magazine; 1.2 s into the 2.5 s reload, 1.300 s remain.
        Time.EndFrame(1.2f);
        possess.UpdateUnitUI();
        Assert.Equal("Magazine: 0/10\nReload: 1.300s", right.text);
        // The labels are made once per possess UI.
        Assert.Equal(3, _ui.GetComponentsInChildren<TextMeshProUGUI>(true).Length);
        // Once the magazine has refilled, a later shot shows no countdown.
        Time.EndFrame(1.3f);
        // By now 2.5 s have passed, so the reload is over and one shot leaves 9 of 10 with no
        // countdown.
        gun.Shoot();
        possess.UpdateUnitUI();
        Assert.Equal("Magazine: 9/10", right.text);

        possess.ExitUnit();
        Assert.False(right.gameObject.activeSelf);
    }

    [Fact]
    public void PossessedUnitsHealthBarIsHiddenThenRestored()
    {
        CameraAbilityPossess possess = Possessor();
        Unit unit = NewUnit("UNIT_KNIGHT");
        GameObject bar = HealthBar(unit);
        possess.EnterUnit(unit);
        Assert.False(bar.activeSelf);
        possess.ExitUnit();
        Assert.True(bar.activeSelf);

        // A bar already hidden before possessing stays hidden after exit, so exit restores the
        // earlier state, not always shown.
        bar.SetActive(false);
        possess.EnterUnit(unit);
        possess.ExitUnit();
        Assert.False(bar.activeSelf);

        bar.SetActive(true);
        possess.EnterUnit(unit);
        // Disabling the ability while possessing also restores the bar.
        possess.enabled = false;
        Assert.True(bar.activeSelf);
    }

    [Fact]
    public void PossessingASecondUnitRestoresTheFirst()
    {
        CameraAbilityPossess possess = Possessor();
        Unit first = NewUnit("UNIT_KNIGHT"), second = NewUnit("UNIT_SQUIRE");
        GameObject firstBar = HealthBar(first), secondBar = HealthBar(second);
        possess.EnterUnit(first);
        // Entering a second unit without exiting restores the first unit's bar and hides only the
        // second's.
        possess.EnterUnit(second);
        Assert.True(firstBar.activeSelf);
        Assert.False(secondBar.activeSelf);
    }
}
