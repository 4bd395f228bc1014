// Stand-in for the game's possess camera, its HUD and the unit's weapons (Landfall.TABS).
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace Landfall.TABS
{
    public class CameraAbilityPossess : MonoBehaviour
    {
        public Unit currentUnit;
        public bool IsPossessing;
        private CameraAbilityPossessUI possessUI;

        public void EnterUnit(Unit unit)
        {
            currentUnit = unit;
            IsPossessing = true;
            possessUI.UI.SetActive(true);
        }

        public void ExitUnit()
        {
            currentUnit = null;
            IsPossessing = false;
            possessUI.EndPossess();
        }

        /// <summary>Called each frame while possessing; the plain HUD has nothing more to refresh.</summary>
        public void UpdateUnitUI()
        {
        }

        private void OnDisable()
        {
        }
    }

    public class CameraAbilityPossessUI : MonoBehaviour
    {
        public GameObject UI;
        public GameObject leftW;
        public GameObject rightW;
        public TextMeshProUGUI leftT;
        public TextMeshProUGUI rightT;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndPossess()
        {
            UI.SetActive(false);
        }
    }

    public class WeaponHandler : MonoBehaviour
    {
        public Weapon leftWeapon;
        public Weapon rightWeapon;
    }

    public class Weapon : MonoBehaviour
    {
    }

    public class RangeWeapon : Weapon
    {
        public int magSize = 1;
        public float reloadTime;
        private int m_shotsFired;
        private float m_reloadDone = float.PositiveInfinity;

        public int GetAmmo()
        {
            if (Time.time >= m_reloadDone)
            {
                m_shotsFired = 0;
                m_reloadDone = float.PositiveInfinity;
            }

            return magSize - m_shotsFired;
        }

        /// <summary>Fires one round; firing the last one starts the reload.</summary>
        public void Shoot()
        {
            if (GetAmmo() <= 0)
                return;
            m_shotsFired++;
            if (GetAmmo() == 0)
                Reload();
        }

        /// <summary>The magazine refills reloadTime seconds from now.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reload()
        {
            m_reloadDone = Time.time + reloadTime;
        }
    }
}
