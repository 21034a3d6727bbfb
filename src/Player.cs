/*
 * Runs the shooter: it keeps a pool of ball objects, draws an aim line while the player swipes,
 * launches every ball one after another on release, and closes the turn once every ball has
 * landed. Swipe, landing, bonus and land-button input arrive through static events hooked in Start
 * and unhooked in OnDestroy. OnSwipe traces the path with CalculateCircleHitReflection and stores
 * its first segment in directionToShoot, which Shoot gives to each ball. Bonuses only add to
 * counters during a turn; BallLanded applies them, moves the player to the first landing point and
 * raises ShootingEnded.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Player : MonoBehaviour
{
    public int startBallsAmount;
    public TMPro.TextMeshProUGUI ballsText;
    public GameObject ballPrefab;
    List<GameObject> Balls = new List<GameObject>();
    public float spawnFrequency;
    public PlayerAim aim;
    public int aimLines = 1;

    public float AimMinAngle;
    public float AimMaxAngle;
    public float aimStartOffset;
    public float aimEndOffset;
    Vector2 directionToShoot;
    Vector2 swipeDirection;
    int coinsToAdd;
    int ballsToAdd;
    int BallsLanded;
    Vector3 playerNewPosition = new Vector3();

    public bool isShooting;

    PlayerDataManager playerDataManager;

    public PlayerSkin defaultPlayerSkin;
    public float minXPosition;
    public float maxXPosition;
    public Rect ballsTextLeftPosition;
    public Rect ballsTextRightPosition;

    public static event Action<Player> ShootingStarted;
    public static event Action<Player> ShootingEnded;

    private void Start()
    {
        // Must be found before ApplyPlayerSkin, which reads the chosen skin name from its data.
        playerDataManager = FindObjectOfType<PlayerDataManager>();
        ApplyPlayerSkin();

        // Starting balls are created only if none were added through AddBall before Start.
        if (Balls.Count == 0)
        {
            for (int i = 0; i < startBallsAmount; i++)
            {
                AddBall();
            }
            UpdateBallsCount();
        }
        InputController.OnSwipe += OnSwipe;
        InputController.OnSwipeEnded += OnSwipeEnded;
        Ball.BallLanded += BallLanded;
        CollectableBall.OnBonusCollect += OnBonusCollect;
        CollectableStar.OnBonusCollect += OnBonusCollect;
        LevelScreen.OnLandPressed += OnLandPressed;

        playerNewPosition = transform.position;
        ReplaceBallsTextByPlayersPosition();
    }

    private void ApplyPlayerSkin()
    {
        SpriteRenderer playerSprite = GetComponent<SpriteRenderer>();
        PlayerSkinHolder skinHolder = FindObjectOfType<PlayerSkinHolder>();
        PlayerSkin myNewPlayerSkin = skinHolder.GetPlayerSkinByName(playerDataManager.Data.PlayerSkinName);
        playerSprite.sprite = myNewPlayerSkin.sprite;
        playerSprite.color = myNewPlayerSkin.color;
    }

    public int GetBallsCount()
    {
        return Balls.Count;
    }

    private void OnLandPressed()
    {
        StopAllCoroutines();

        BallsLanded = 0;
        // Counting restarts and every ball is reported as landed, so the last call reaches
        // Balls.Count and ends the turn exactly once; the first call, for the last ball in the
        // list, picks the new position.
        for (int i = Balls.Count - 1; i >= 0; i--)
        {
            BallLanded(Balls[i].GetComponent<Ball>());
        }

        isShooting = false;
    }

    private void OnBonusCollect(ICollectable sender, int amount)
    {
        if (sender is CollectableBall)
            ballsToAdd += amount;
        if (sender is CollectableStar)
            coinsToAdd += amount;
    }

    private void ReplaceBallsTextByPlayersPosition()
    {
        // A player at or left of world x = 0 gets the right-hand text slot, otherwise the
        // left-hand one.
        if (playerNewPosition.x <= 0) ReplaceBalltext(1);
        else ReplaceBalltext(0);
    }

    private void ReplaceBalltext(int side = 0)
    {
        if (side == 0)
        {
            // The Rect fields hold two anchors: x and y become anchorMin, width and height become
            // anchorMax.
            ballsText.GetComponent<RectTransform>().anchorMin = new Vector2(ballsTextLeftPosition.x, ballsTextLeftPosition.y);
            ballsText.GetComponent<RectTransform>().anchorMax = new Vector2(ballsTextLeftPosition.width, ballsTextLeftPosition.height);
            ballsText.alignment = TMPro.TextAlignmentOptions.Right;
        }
        else
        {
            ballsText.GetComponent<RectTransform>().anchorMin = new Vector2(ballsTextRightPosition.x, ballsTextRightPosition.y);
            ballsText.GetComponent<RectTransform>().anchorMax = new Vector2(ballsTextRightPosition.width, ballsTextRightPosition.height);
            ballsText.alignment = TMPro.TextAlignmentOptions.Left;
        }
    }

    private void BallLanded(Ball ball)
    {
        BallsLanded++;


        if (BallsLanded == 1)
        {
            // The clamp limits are local to the parent: with the parent at x = 1 and scale 1,
            // minXPosition -2 and maxXPosition 2 give -1 to 3, so a ball at x = 4.5 yields 3.
            float min = transform.parent.TransformPoint(new Vector3(minXPosition, 0, 0)).x;
            float max = transform.parent.TransformPoint(new Vector3(maxXPosition, 0, 0)).x;

            playerNewPosition = new Vector3(Mathf.Clamp(ball.transform.position.x, min, max), transform.position.y, transform.position.z);
        }

        if (BallsLanded == Balls.Count)
        {
            transform.DOMove(playerNewPosition, .5f);
            ReplaceBallsTextByPlayersPosition();
            BallsLanded = 0;
            // New balls are added after the landing count was compared and reset, so they join
            // from the next shot.
            AddBall(ballsToAdd);
            ballsToAdd = 0;
            // Goes through the Coins setter, which raises PlayerData.OnPlayerDataChange and so
            // saves the data, even when the amount is 0.
            AddCoin(coinsToAdd);
            coinsToAdd = 0;
            ShootingEnded(this);
            isShooting = false;
        }

        ball.gameObject.SetActive(false);
    }

    void OnSwipe(Vector2 Direction, float Distance)
    {
        // Inside the allowed range the aim is white; elsewhere in the upper half (0 to 180
        // degrees) it is grey and half transparent; below that it is hidden and swipeDirection
        // keeps its last value.
        if (IsAimAtAppropriateAngle(Direction, AimMinAngle, AimMaxAngle))
        {
            aim.SetColor(Color.white);
        }
        else
        {
            if (!IsAimAtAppropriateAngle(Direction))
            {
                aim.Show(false);
                return;
            }
            else
            {
                aim.SetColor(new Color(0.5f, 0.5f, 0.5f, 0.5f));
            }
        }

        swipeDirection = Direction;
        aim.Show(true);
        DrawAim(aimStartOffset, aimEndOffset);
    }

    private void OnSwipeEnded(Vector2 Direction, float Distance)
    {
        aim.Show(false);
        // The shot uses directionToShoot from the last aim drawn; this release direction only
        // decides whether to shoot.
        if (IsAimAtAppropriateAngle(Direction, AimMinAngle, AimMaxAngle))
        {
            StartCoroutine(Shoot());
            isShooting = true;
        }
    }

    bool IsAimAtAppropriateAngle(Vector2 Direction)
    {
        return IsAimAtAppropriateAngle(Direction, 0, 180);
    }

    /// <summary>
    /// Atan2 gives degrees from -180 to 180, 0 pointing right and 90 straight up; for example (1,
    /// 0.1) is about 5.7 degrees and fails a range of 10 to 170.
    /// </summary>
    bool IsAimAtAppropriateAngle(Vector2 Direction, float minAngle, float maxAngle)
    {
        float angles = Mathf.Rad2Deg * Mathf.Atan2(Direction.y, Direction.x);
        if (angles >= minAngle && angles <= maxAngle)
        {
            return true;
        }
        return false;
    }

    private void AddBall()
    {
        AddBall(1);
    }

    public void AddBall(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            GameObject ball = Instantiate(ballPrefab, transform.position, Quaternion.identity, transform.Find("Balls"));
            Balls.Add(ball);
        }
        UpdateBallsCount();
    }

    private void AddCoin(int amount)
    {
        playerDataManager.Data.Coins += amount;
    }
    
    IEnumerator Shoot()
    {
        int ballsLeft = Balls.Count;
        ShootingStarted(this);

        // Launches from the last ball in the list to the first, each reset to the player's
        // position; the text counts balls still waiting, so three balls show 2, 1, 0.
        for (int i = ballsLeft - 1; i >= 0; i--)
        {
            Balls[i].GetComponent<Ball>().moveDirection = directionToShoot.normalized;
            Balls[i].transform.position = transform.position;
            Balls[i].SetActive(true);
            UpdateBallsCount(i);
            yield return new WaitForSeconds(spawnFrequency);
        }
    }

    void DrawAim() { DrawAim(0, 0); }
    void DrawAim(float startOffset) { DrawAim(startOffset, 0); }
    void DrawAim(float startOffset, float endOffset)
    {
        // The cast radius is half the player's world x scale, only the Hitable layer is checked,
        // and the list holds aimLines + 1 points.
        var points = CalculateCircleHitReflection(transform.position, transform.lossyScale.x / 2, swipeDirection, 100f, 1 << LayerMask.NameToLayer("Hitable"), aimLines);

        if (points.Count > 0)
        {
            float distance = 0f;
            // The first segment sets the shot direction, so aimLines must be at least 1 for
            // points[1] to exist.
            directionToShoot = points[1] - (Vector2)transform.position;

            if (startOffset > 0)
            {
                points[0] += directionToShoot.normalized * startOffset;
            }

            if (endOffset > 0)
            {
                // The end offset pulls the last point back along the first segment's direction,
                // not the last segment's.
                points[points.Count - 1] -= directionToShoot.normalized * endOffset;
            }

            var pointsToDisplay = new List<Vector3>();

            for (int i = 0; i < points.Count; i++)
            {
                pointsToDisplay.Add(points[i]);
                if (i > 0)
                {
                    distance += Vector2.Distance(points[i - 1], points[i]);
                }
            }

            aim.SetPositions(pointsToDisplay.ToArray());
        }
    }

    /// <summary>
    /// Adds one point per bounce after origin. Each pass circle-casts up to distance, walks the
    /// hits in order, passes over Bonus ones and stops at the first other hit. A Swith Direction
    /// hit restarts the trace at that object's position; any other reflects the direction off its
    /// normal from one unit before its centroid. With no usable hit the same origin is added again.
    /// </summary>
    List<Vector2> CalculateCircleHitReflection(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, int count)
    {
        List<Vector2> points = new List<Vector2>();
        points.Add(origin);

        Debug.DrawRay(origin, direction * 100f, Color.blue, 2);

        for (int i = 0; i < count; i++)
        {
            var hits = Physics2D.CircleCastAll(origin, radius, direction, distance, layerMask);
            foreach (var hit in hits)
            {
                if (hit.collider.tag == "Swith Direction")
                {
                    origin = hit.transform.position;
                    direction = hit.centroid - direction.normalized;
                    break;
                }
                if (hit.collider.tag != "Bonus")
                {
                    origin = hit.centroid - direction.normalized;
                    direction = Vector2.Reflect(direction.normalized, hit.normal);
                    break;
                }
            }
            points.Add(origin);
            Debug.DrawRay(origin, direction * 100f, Color.blue, 2);
        }
        return points;
    }

    public void UpdateBallsCount(int amount)
    {
        ballsText.text = amount.ToString();
    }

    public void UpdateBallsCount()
    {
        UpdateBallsCount(Balls.Count);
    }

    private void OnDestroy()
    {
        InputController.OnSwipe -= OnSwipe;
        InputController.OnSwipeEnded -= OnSwipeEnded;
        Ball.BallLanded -= BallLanded;
        CollectableBall.OnBonusCollect -= OnBonusCollect;
        CollectableStar.OnBonusCollect -= OnBonusCollect;
        LevelScreen.OnLandPressed -= OnLandPressed;
    }
}
