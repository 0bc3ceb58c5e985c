/*
 * Builds and holds three pools of inactive projectile objects (gun, laser and missile), loaded
 * from Resources prefabs and placed under this object. Each list property fills the pools on first
 * use if its list is empty, so reading any one of them makes all three ready. ProjectileController
 * reads these lists and reorders them to cycle through the entries.
 */
using UnityEngine;
using System.Collections.Generic;
using Bingo;

public class ProjectileModel : Model {

    private string path = "Prefabs/Projectile";
    private string missilePath = "Prefabs/Missile";
    private string laserPath = "Prefabs/Laser";


    public int maxProjectile;

    private List<Projectile> _projectileList = new List<Projectile>();
    private List<Projectile> _missileList = new List<Projectile>();
    private List<Projectile> _laserList = new List<Projectile>();

    public List<Projectile> projectileList
    {
        get
        {
            // An empty list starts a load. LoadResources returns early once the gun list has
            // entries, so the fill happens only once.
            if (_projectileList.Count == 0)
            {
                LoadResources();
            }
            return _projectileList;
        }
    }

    public List<Projectile> missileList
    {
        get
        {
            if (_missileList.Count == 0)
            {
                LoadResources();
            }
            return _missileList;
        }
    }

    public List<Projectile> laserList
    {
        get
        {
            if (_laserList.Count == 0)
            {
                LoadResources();
            }
            return _laserList;
        }
    }

    public void LoadResources()
    {
        // Only the gun list is checked, because one loop fills all three lists together.
        if (_projectileList.Count > 0)
        {
            return;
        }

        GameObject projectileRes = Resources.Load<GameObject>(path);

        GameObject missileRes = Resources.Load<GameObject>(missilePath);
        GameObject laserRes = Resources.Load<GameObject>(laserPath);

        // Each pass adds one entry to every pool, so the three lists end with maxProjectile
        // entries each.
        for(int i = 0 ; i < maxProjectile ; i ++)
        {
            GameObject projectile = GameObject.Instantiate(projectileRes);
            projectile.transform.SetParent(transform);
            projectile.transform.localPosition = Vector3.zero;
            projectile.SetActive(false);
            _projectileList.Add(projectile.GetComponent<Projectile>());

            GameObject laser = GameObject.Instantiate(laserRes);
            laser.transform.SetParent(transform);
            laser.transform.localPosition = Vector3.zero;
            laser.SetActive(false);
            _laserList.Add(laser.GetComponent<Projectile>());

            GameObject missile = GameObject.Instantiate(missileRes);
            missile.transform.SetParent(transform);
            missile.transform.localPosition = Vector3.zero;
            // Missiles start turned 180 degrees about y, unlike gun and laser shots.
            missile.transform.localEulerAngles = new Vector3(0, 180, 0);
            missile.SetActive(false);
            _missileList.Add(missile.GetComponent<Projectile>());
        }
    }
}
