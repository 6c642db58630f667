/*
 * Pre-spawns bullet objects under one scene root and hands out their transforms. Enemy bullets are
 * reused round-robin from a fixed ring. Player bullets move between a free list and a locked list
 * until they are released. Init creates the root and fills both pools.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class BulletsPool : MonoSingleton<BulletsPool>
{
    const int ENEMY_BULLETS_POOL_COUNT = 30;
    const int PLAYER_BULLETS_POOL_COUNT = 30;

	[SerializeField]
	public GameObject _EnemyBulletPrefab;

    [SerializeField]
    public GameObject _PlayerBulletPrefab;

    public override void Init()
    {
        _bulletsPoolRoot = new GameObject().transform;
        _bulletsPoolRoot.name = "BulletsPool";
        for (int i = 0; i < ENEMY_BULLETS_POOL_COUNT; ++i)
        {
            AddBulletTo(_enemyBullets, _EnemyBulletPrefab);
        }

        for (int i = 0; i < PLAYER_BULLETS_POOL_COUNT; ++i)
        {
            AddBulletTo(_playerBullets, _PlayerBulletPrefab);
        }
    }

    /// <summary>
    /// Spawns one bullet under the pool root, pairs its transform with its TrailRenderer, and
    /// appends the pair to the given list.
    /// </summary>
    Bullet AddBulletTo(List<Bullet> bulletsList, GameObject prefab)
    {
        GameObject bulletObj = (GameObject)Instantiate(prefab);
        bulletObj.transform.parent = _bulletsPoolRoot;
        var bullet = new Bullet(bulletObj.transform, bulletObj.GetComponent<TrailRenderer>());
        bulletsList.Add(bullet);
        return bullet;
    }

    Transform _bulletsPoolRoot;

    /// <summary>
    /// Index of the enemy bullet handed out last; it is advanced before use.
    /// </summary>
    int _enemyBulletsIndex = 0;
    List<Bullet> _enemyBullets = new List<Bullet>();

    List<Bullet> _playerBullets = new List<Bullet>();
    List<Bullet> _playerBulletsLocked = new List<Bullet>();

    /// <summary>
    /// Recycles the next bullet in the ring whether or not it is still flying. Because of the
    /// pre-increment, a 30-bullet ring returns index 1 first, then 2 to 29, then 0. The trail is
    /// cleared so it does not streak from the bullet's old position.
    /// </summary>
    public Transform GetEnemyBullet()
    {
        ++_enemyBulletsIndex;
        if(_enemyBulletsIndex >= _enemyBullets.Count)
        {
            _enemyBulletsIndex = 0;
        }
        _enemyBullets[_enemyBulletsIndex].trailRenderer.Clear();
        return _enemyBullets[_enemyBulletsIndex].transform;
    }
    
    /// <summary>
    /// Takes the first free player bullet, or spawns a new one when none are free, so the pool
    /// grows with demand. Either way the bullet ends up only in the locked list.
    /// </summary>
    public Transform GetPlayerBullet()
    {
        if (_playerBullets.Count > 0)
        {
            var bullet = _playerBullets[0];
            bullet.trailRenderer.Clear();
            _playerBullets.RemoveAt(0);
            _playerBulletsLocked.Add(bullet);
            return bullet.transform;
        }
        else
        {
            // AddBulletTo appends to the free list, so the new bullet is taken straight back out
            // before being locked.
            var bullet = AddBulletTo(_playerBullets, _PlayerBulletPrefab);
            _playerBullets.Remove(bullet);
            _playerBulletsLocked.Add(bullet);
            return bullet.transform;
        }
    }

    /// <summary>
    /// Moves the matching locked bullet back to the free list with a cleared trail; a transform
    /// that is not locked is ignored.
    /// </summary>
    public void ReleasePlayerBullet(Transform bulletTransform)
    {
        for (var i = 0; i < _playerBulletsLocked.Count; ++i)
        {
            var bullet = _playerBulletsLocked[i];
            if (bullet.transform == bulletTransform)
            {
                bullet.trailRenderer.Clear();
                _playerBullets.Add(bullet);
                _playerBulletsLocked.RemoveAt(i);
                break;
            }
        }
    }
}
