/*
 * Plays a shot effect on UI transforms. A voice clip plays first, then after a one-second wait the
 * gun is placed and oriented, and up to three bullet effects are scattered around a target. Awake
 * gathers the bullet ABSAnimationComponents under bulletRoot and deactivates them all. GetBullet
 * then hands out the first inactive one, so an inactive bullet counts as free. When every bullet
 * is active, GetBullet returns null and ShowBullet skips that shot. PlayerAnimation is a coroutine
 * and must be run through StartCoroutine.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections;

public class ShootAniamtion : MonoBehaviour {
    /// <summary>
    /// ShowGun turns each value into a horizontal mirror (x scale of 1 or -1) and a z rotation for
    /// gunRoot.
    /// </summary>
    public enum DicType {
        Bottom_Top,
        Bottom_Left,
        Bottom_Right,
        Left_Top,
        Left_Bottom,
        Left_TRight,
        Right_Top,
        Right_Left,
        Right_Bottom,
        Top_Bottom,
        Top_Left,
        Top_Right,
    }

    [SerializeField]
    private RectTransform gunRoot;
    [SerializeField]
    private RectTransform gun;
    private ABSAnimationComponent gunAnim;

    [SerializeField]
    private GameObject bulletRoot;
    private ABSAnimationComponent[] bullets;
    [SerializeField]
    float delay = 0.2f;

    private Vector3 curTarget;
    /// <summary>
    /// GetBullet wraps this to 0 once it is out of range and sets it to the index of each bullet it
    /// hands out.
    /// </summary>
    private int lastIndex = 0;

    public IEnumerator PlayerAnimation(Vector3 pos, Vector3 target, DicType type,int sex)
    {
        // Clip 19 goes through the overload that picks male or female by the sex argument.
        GameWorld.GameWorld.audioManager.PlayAudio(19, sex);
        yield return new WaitForSeconds(1);
        curTarget = target;
        ShowGun(pos, type);
        // Bullets run in their own coroutine, so PlayerAnimation ends one frame later without
        // waiting for the burst.
        StartCoroutine(ShowBullet(target));

        yield return 0;
    }

    void Awake()
    {
        // Passing true includes inactive children, and deactivating them all makes every bullet
        // available at the start.
        bullets = bulletRoot.GetComponentsInChildren<ABSAnimationComponent>(true);
        for (int i = 0; i < bullets.Length; i++)
        {
            bullets[i].gameObject.SetActive(false);
        }
        gunAnim = gun.GetComponent<ABSAnimationComponent>();
        gun.gameObject.SetActive(false);
    }
    void ShowGun(Vector3 pos,DicType type)
    {
        // Every case sets both scale and rotation, so one shot's orientation does not carry into
        // the next. For example, Right_Top mirrors and rotates 45 degrees, while Bottom_Top uses
        // the default scale and rotation.
        switch (type)
        {
            case DicType.Bottom_Left:
                gunRoot.localScale = new Vector3(-1, 1, 1);
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, 45));
                break;
            case DicType.Bottom_Right:
                gunRoot.localScale = Vector3.one;
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, -45));
                break;
            case DicType.Bottom_Top:
                gunRoot.localScale = Vector3.one;
                gunRoot.localRotation = Quaternion.identity;
                break;
            case DicType.Left_Bottom:
                gunRoot.localScale = Vector3.one;
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                break;
            case DicType.Left_Top:
                gunRoot.localScale = Vector3.one;
                gunRoot.localRotation = Quaternion.identity;
                break;
            case DicType.Left_TRight:
                gunRoot.localScale = Vector3.one;
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, -45));
                break;
            case DicType.Right_Bottom:
                gunRoot.localScale = new Vector3(-1, 1, 1);
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, 135));
                break;
            case DicType.Right_Left:
                gunRoot.localScale = new Vector3(-1, 1, 1);
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                break;
            case DicType.Right_Top:
                gunRoot.localScale = new Vector3(-1, 1, 1);
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, 45));
                break;
            case DicType.Top_Bottom:
                gunRoot.localScale = new Vector3(-1, 1, 1);
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, 160));
                break;
            case DicType.Top_Left:
                gunRoot.localScale = new Vector3(-1, 1, 1);
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, 100));
                break;
            case DicType.Top_Right:
                gunRoot.localScale = Vector3.one;
                gunRoot.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                break;
        }
        gunRoot.position = pos;
        // The gun is activated on the first shot and stays active for later shots.
        if (!gun.gameObject.activeSelf)
        {
            gun.gameObject.SetActive(true);
        }
        // Restart replays the gun tween from the start, including its delay, even if an earlier
        // run is still playing.
        gunAnim.tween.Restart(true);
    }

    IEnumerator ShowBullet(Vector3 pos)
    {

        // Shots are delay seconds apart, 0.2 by default. A skipped shot adds no wait, so a full
        // pool ends the loop early.
        for (int i = 0; i < 3; i++)
        {
            ABSAnimationComponent absAnim = GetBullet();
            if (absAnim == null)
            {
                continue;
            }
            // The world position is set to the target first, and then the random offset is applied
            // in local space. For example, a local position of (100, 50) with an offset of (-30,
            // 120) becomes (70, 170).
            absAnim.gameObject.transform.position = pos;
            absAnim.gameObject.transform.localPosition = GetRandomPos(absAnim.gameObject.transform.localPosition);

            // Each bullet plays common clip 0, which the audio on/off flag can silence.
            GameWorld.GameWorld.audioManager.PlayAudio(0, true);
            absAnim.gameObject.SetActive(true);
            absAnim.tween.Restart(true);
            yield return new WaitForSeconds(delay);
        }

        yield return 0;
    }

    ABSAnimationComponent GetBullet()
    {
        if(lastIndex >= bullets.Length)
        {
            lastIndex = 0;
        }

        for (int i = 0; i < bullets.Length;i++)
        {
            var bullet = bullets[i];
            // An active bullet is treated as still in use.
            if (bullet.gameObject.activeSelf)
            {
                continue;
            }
            lastIndex = i;
            return bullet;
        }
        return null;
    }

    Vector3 GetRandomPos(Vector3 pos)
    {
        // With int arguments Random.Range excludes the upper bound, so each offset is a whole
        // number from -189 to 188.
        float x = Random.Range(-189, 189);
        float y = Random.Range(-189, 189);

        // Only x and y are offset; z keeps the target's local depth.
        return new Vector3(pos.x + x, pos.y + y, pos.z);
    }

}
