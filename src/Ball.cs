/*
 * Moves a ball by hand on each fixed step and finds hits with a circle cast on the "Hitable" layer
 * instead of physics collisions. The hit object's tag decides the response: a cell is damaged and
 * the ball bounces, a bonus is collected, a switcher may redirect the ball, the floor raises
 * BallLanded, and anything else just reflects it. Two timers act as safeguards: after
 * timeToConsiderBeingStuck seconds without a cell hit, the direction is nudged downward, and every
 * timeToCheckPosition seconds a ball outside the game field's rectangle counts as landed.
 */
using System;
using UnityEngine;

[RequireComponent (typeof(SpriteRenderer))]
public class Ball : MonoBehaviour
{
    #region delegate
    /// <summary>
    /// The empty delegate lets the event be raised with no subscribers without a null check.
    /// </summary>
    public static event Action<Ball> BallLanded = delegate { };
    #endregion

    #region public variables
    public float ballSpeed;
    public Vector3 moveDirection { get; set; }

    public float timeToConsiderBeingStuck = 15;
    public float timeToCheckPosition = 3;
    #endregion

    #region private variables
    private PlayerDataManager playerDataManager;
    public PlayerSkin defaultPlayerSkin;

    /// <summary>
    /// Added to the direction each time the ball counts as stuck, so repeated nudges accumulate.
    /// </summary>
    private Vector3 downDirection = Vector3.down * 0.125f;
    private Rect gamefield;
    private float ballRadius;
    private float checkPositionTimer;
    private float noHitTimer;
    private Vector3 startPos;
    #endregion


    #region Unity Api functions
    private void Start()
    {
        playerDataManager = FindObjectOfType<PlayerDataManager>();
        ApplyPlayerSkin();

        // get game field to check if balls is inside of it or not
        gamefield = GetRectFromSize(GameObject.FindGameObjectWithTag("Game Field").transform);
        // Half of the world x scale serves as the radius for the circle cast.
        ballRadius = transform.lossyScale.x / 2;

        startPos = transform.position;
    }

    private void FixedUpdate()
    {
        // model of motion
        transform.position += moveDirection * Time.deltaTime * ballSpeed;

        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so both timers advance in
        // physics time.
        noHitTimer += Time.deltaTime;
        checkPositionTimer += Time.deltaTime;

        // detect collisions by raycast
        RaycastHit2D hit = Physics2D.CircleCast(transform.position, ballRadius, moveDirection, ballSpeed * Time.deltaTime, 1 << LayerMask.NameToLayer("Hitable"));
        // The cast starts at the already moved position and reaches one step's travel ahead, so it
        // finds only obstacles the ball is about to reach.
        if (hit.collider != null)
        {
            switch (hit.collider.tag)
            {
                case "Cell":
                    // damage the cell
                    IHitable hitableCell = hit.collider.GetComponent<IHitable>();
                    hitableCell.OnHit();

                    // Only cell hits reset the stuck timer, so bouncing between walls alone still
                    // triggers the nudge.
                    noHitTimer = 0;

                    // Reflecting the normalized vector gives a unit-length direction after each
                    // bounce.
                    moveDirection = Vector2.Reflect(moveDirection.normalized, hit.normal);
                    break;

                case "Bonus":
                    ICollectable bonus = hit.collider.GetComponent<ICollectable>();
                    bonus.Collect();
                    break;

                case "Swith Direction":
                    ISwitchingDirection directionSwitch = hit.collider.GetComponent<ISwitchingDirection>();
                    directionSwitch.SwitchDirection(this);
                    break;

                case "Floor":
                    // The direction is left unchanged, and listeners decide what happens to the
                    // landed ball.
                    BallLanded(this);
                    break;

                default:
                    moveDirection = Vector2.Reflect(moveDirection.normalized, hit.normal);
                    break;
            }
        }

        
        if (noHitTimer >= timeToConsiderBeingStuck)
        {
            // Example: a ball moving along (1,0) becomes (1,-0.125), so it drifts down until the
            // next bounce normalizes it.
            moveDirection += downDirection;
            noHitTimer = 0;
        }

        // check if ball fell off gamefield
        if (checkPositionTimer >= timeToCheckPosition)
        {
            // The rectangle is built once in Start, so it does not follow later moves of the game
            // field.
            if (!gamefield.Contains(transform.position))
            {
                BallLanded(this);
            }

            checkPositionTimer = 0;
        }

    }
    #endregion

    #region private functions

    private void ApplyPlayerSkin()
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        PlayerSkin playerSkin = FindObjectOfType<PlayerSkinHolder>().GetPlayerSkinByName(playerDataManager.Data.PlayerSkinName);

        spriteRenderer.sprite = playerSkin.sprite;
        spriteRenderer.color = playerSkin.color;
    }

    /// <summary>
    /// Example: position (0,0) and scale (6,10) give min (-3,-5) and max (3,5), a rectangle centred
    /// on the object.
    /// </summary>
    private Rect GetRectFromSize(Transform obj)
    {
        return new Rect()
        {
            position = obj.position,
            min = new Vector2(obj.position.x - obj.lossyScale.x / 2, obj.position.y - obj.lossyScale.y / 2),
            max = new Vector2(obj.position.x + obj.lossyScale.x / 2, obj.position.y + obj.lossyScale.y / 2)
        };
    }
    #endregion
}
