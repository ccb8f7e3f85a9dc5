// Stand-in for the game's own classes (its main assembly, global namespace), which can't be had
// here: only the members that the plug-in and the host example use, each doing the little that
// the game does for them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public PlayerHandler player;

    private void Awake()
    {
        instance = this;
    }
}

public class PlayerHandler : MonoBehaviour
{
    public MovementPlayer Movement;
    public AttackPlayer Attack;
    public FarmActionPlayer farmAction;
    public TamingPlayer Taming;
    public StatPlayer Stat;
}

public class MovementPlayer : MonoBehaviour
{
    private const float Speed = 4f;
    public Vector3 _moveDirection;
    public bool isSwim;

    private void Update()
    {
        MovementDirection();
    }

    /// <summary>Input relative to the camera; kept from inlining so that a patch on it takes hold.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void MovementDirection()
    {
        Quaternion yaw = Quaternion.Euler(0f, Camera.main.transform.eulerAngles.y, 0f);
        _moveDirection = yaw * new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
        transform.position = transform.position + _moveDirection * (Speed * Time.deltaTime);
    }
}

public class AttackPlayer : MonoBehaviour
{
    public bool isAttacking;
    public bool isMining;
    public bool isRolling;
}

public class FarmActionPlayer : MonoBehaviour
{
    public bool IsWatering;
    public bool IsHoe;
}

public class TamingPlayer : MonoBehaviour
{
    public int partyMonsterSlot = -1;
    public bool isMounted;
}

public class StatPlayer : MonoBehaviour
{
    public List<MonsterHandler> currentPetStat = new List<MonsterHandler>();
}

public class MonsterHandler : MonoBehaviour
{
    public bool tamed;
    /// <summary>Whether the game's target marker shows over it.</summary>
    public bool markerShown;

    public bool IsTamed()
    {
        return tamed;
    }

    public void DisplayTarget(bool show)
    {
        markerShown = show;
    }
}

public class MonsterDamage : MonoBehaviour
{
    public MonsterHandler Monster;
    public bool deadMotionStart;
}

/// <summary>The camera's depth-of-field effect.</summary>
public class DepthOfFieldEffect : Behaviour
{
    public float focalLength;
    public float focalSize;
    public float aperture;
}

public class CameraManager : MonoBehaviour
{
    public static CameraManager instance;
    public DepthOfFieldEffect depthOfField;

    private void Awake()
    {
        instance = this;
    }

    public void SetDoF(float focalLength, float focalSize, float aperture)
    {
        depthOfField.focalLength = focalLength;
        depthOfField.focalSize = focalSize;
        depthOfField.aperture = aperture;
    }

    /// <summary>The game's own camera: a fixed spot above and behind the player, looking at it.</summary>
    private void LateUpdate()
    {
        Vector3 player = GameManager.instance.player.transform.position;
        Transform cam = Camera.main.transform;
        cam.position = player + new Vector3(0f, 8f, -10f);
        cam.rotation = Quaternion.LookRotation(player - cam.position);
    }
}

public class MinimapCamera : MonoBehaviour
{
    public static float yRot;

    /// <summary>Turns the minimap with the main camera.</summary>
    private void Update()
    {
        yRot = Camera.main.transform.eulerAngles.y;
    }
}
