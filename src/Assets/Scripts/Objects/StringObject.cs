/*
 * Runs the plucked string that balls bounce off. A click outside any UI plucks it: it plays a
 * damped wobble and turns its collider on for a short window, and a ball that touches it in that
 * window is sent back downward. Each hit raises a counter that drains every frame. When the
 * counter crosses a threshold that grows with the number of unlocked balls, SetState switches to
 * Perfect, which brings in flame, blur, particles and new colors, and dropping back below the
 * threshold returns it to Common. Update also times bursts of clicks for analytics. Awake must run
 * first, since it creates the materials and finds the managers that later calls use.
 */
using Assets.Scripts.Balls;
using Assets.Scripts.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Objects
{
    public class StringObject : MonoBehaviour
    {
        /// <summary>
        /// Seconds the collider stays enabled after each click; timer counts that window down.
        /// </summary>
        [SerializeField]
        float time = .1f;
        float timer;

        [SerializeField]
        Slider perfectSlider;
        /// <summary>
        /// Base hit threshold for Perfect; each unlocked ball adds 2, so 5 balls gives 30 + 10 =
        /// 40.
        /// </summary>
        [SerializeField, Header("Perfect")]
        int requiredHitsForPerfectState = 30;
        /// <summary>
        /// Base of the counter's cap and slider scale; each unlocked ball adds 2/0.75, so 5 balls
        /// gives 40 + 13.33 = 53.33.
        /// </summary>
        [SerializeField]
        int maxHitsPerfectState = 40;
        [SerializeField]
        Color commonColor,
            perfectColor,
            perfectStringColor,
            perfectStringDarkColor;

        [SerializeField]
        Transform blurTransform;
        [SerializeField]
        Transform backgroundBlurTransform;
        [SerializeField]
        Transform foregroundBlurTransform;
        [SerializeField]
        Transform fireImage;
        [SerializeField]
        GameObject fireBlur;

        /// <summary>
        /// perfectTimer is set to 2 s on each hit and slows the counter's drain while it is
        /// positive; clickingTimer at -1 means no click burst is open, and clickingStartTime at 0
        /// means no burst start is recorded.
        /// </summary>
        float perfectTimer,
            clickingStartTime,
            clickingEndTime,
            clickingTimer = -1f,
            currentHitsCount;

        [SerializeField]
        Material stringMaterialEditor;
        [SerializeField]
        Material staticStringMaterialEditor;
        [SerializeField]
        MeshRenderer staticMeshRenderer;
        [SerializeField]
        ParticleSystem ps;

        /// <summary>
        /// Counts down to the next repeat of the perfect text while in Perfect.
        /// </summary>
        float perfectTextTimer = 0f;

        /// <summary>
        /// Instances built in Awake from the editor materials, so color and displacement writes
        /// change only this string and not the assets.
        /// </summary>
        Material stringMaterial;
        Material staticStringMaterial;
        /// <summary>
        /// Rest and mid-pluck colors that AnimateString blends between; SetState picks them per
        /// state.
        /// </summary>
        Color staticStringColor;
        Color movingStringColor;

        /// <summary>
        /// Static, so it holds whichever state was set last on any instance.
        /// </summary>
        public static StringState StringState { get; private set; }

        UIManager uiManager;
        BallManager ballManager;

        void Awake()
        {
            uiManager = FindObjectOfType<UIManager>();
            ballManager = FindObjectOfType<BallManager>();

            stringMaterial = new Material(stringMaterialEditor);
            staticStringMaterial = new Material(staticStringMaterialEditor);

            GetComponent<MeshRenderer>().sharedMaterial = stringMaterial;
            staticMeshRenderer.sharedMaterial = staticStringMaterial;

            // Runs before the blur setup below because ToggleBlur(false) only tweens the blurs
            // shut over 0.4 s; the next lines hide them and zero their height at once, so the
            // Perfect tweens start from nothing.
            SetState(StringState.Common);

            blurTransform.gameObject.SetActive(false);
            blurTransform.localScale = new Vector3(1.12f, 0, 1f);
            backgroundBlurTransform.gameObject.SetActive(false);
            backgroundBlurTransform.localScale = new Vector3(1.12f, 0, 1f);
            foregroundBlurTransform.gameObject.SetActive(false);
        }


        void Update()
        {
            // Acts only on a left press this frame when no UI element is selected and the pointer
            // is not over UI.
            if (EventSystem.current.currentSelectedGameObject == null && Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
            {
                GetComponent<BoxCollider2D>().enabled = true;

                timer = time;

                // Maps pointer x from screen to -1..1, then to local units of the string: a click
                // at 3/4 width gives 0.5 * extents.x / localScale.x.
                float offset = ((Input.mousePosition.x / Screen.width) * 2 - 1)
                    * GetComponent<MeshRenderer>().bounds.extents.x / transform.localScale.x;
                AnimateString(offset);
                PlayZoneClicked();
            }

            // Each click resets clickingTimer to 1, so a burst ends after one second with no
            // clicks; the burst length is then sent to analytics and the timer returns to -1.
            if (clickingTimer >= 0f)
            {
                if (clickingTimer <= 0f)
                {
                    AnalyticsManager.instance.TimeClicked(Time.time - clickingStartTime);
                    clickingStartTime = 0f;
                    clickingEndTime = Time.time;
                    clickingTimer = -1f;
                }
                else
                {
                    // Clamped at 0 so the next frame takes the reporting branch.
                    clickingTimer = Mathf.Max(0f, clickingTimer - Time.deltaTime);
                }
            }

            if (timer > 0f)
            {
                timer -= Time.deltaTime;
                if (timer <= 0f)
                {
                    GetComponent<BoxCollider2D>().enabled = false;
                }
            }

            // Drain is per frame, not scaled by deltaTime: 0.5 per frame with no hit in the last 2
            // s, and 0.02 per frame otherwise.
            if (perfectTimer <= 0f)
            {
                currentHitsCount = Mathf.Max(0f, currentHitsCount - .5f);
                UpdateSlider();
            }
            else
            {
                perfectTimer -= Time.deltaTime;
                currentHitsCount = Mathf.Max(0f, currentHitsCount - .02f);
                UpdateSlider();

                UpdatePerfectText();
            }
        }

        /// <summary>
        /// While Perfect, shows the text again each time its random 6–12 s timer runs out; outside
        /// Perfect the timer is zeroed.
        /// </summary>
        void UpdatePerfectText()
        {
            if (StringState == StringState.Perfect)
            {
                if (perfectTextTimer <= 0f)
                {
                    ShowPerfectText(false);
                }
                else
                {
                    perfectTextTimer -= Time.deltaTime;
                }
            }
            else
                perfectTextTimer = 0f;

        }

        /// <summary>
        /// Tweens x from 0 to 2 over 2 s. The force e^(-4x)·sin(50x) starts at 0 and rings down,
        /// with its envelope at about 0.018 by x = 1. The pluck offset fades to 0 over the tween.
        /// Killing by id first lets a new pluck replace a running one.
        /// </summary>
        void AnimateString(float offset)
        {
            SfxManager.instance.PlaySingle("String");
            DOTween.Kill("Displacement Force");
            DOVirtual.Float(0f, 2, 2, x =>
            {
                float noiseX = Mathf.Exp(-4 * x) * Mathf.Sin(50 * x);

                stringMaterial.SetFloat("_StringDisplacementForce", noiseX);
                float forceOffset = Mathf.Lerp(offset, 0, x / 2);
                stringMaterial.SetFloat("_StringDisplacementX", forceOffset);

                stringMaterial.color = Color.Lerp(movingStringColor, staticStringColor, x / 2);
                // The static mesh moves from 20% to 100% of the way to the rest color (0.2 + 2·0.4
                // = 1) as x goes from 0 to 2.
                staticStringMaterial.color = Color.Lerp(movingStringColor, staticStringColor, .2f + x * .4f);
            })
                .SetId("Displacement Force");
        }

        /// <summary>
        /// Only colliders tagged "Ball" count; they must carry a Ball and a Rigidbody2D. The hit is
        /// counted before the ball is redirected.
        /// </summary>
        void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.collider.tag == "Ball")
            {
                var ball = collision.collider.GetComponent<Ball>();
                ball.HitString();

                AddBallHit();

                var rigidbody = ball.GetComponent<Rigidbody2D>();
                rigidbody.velocity = RecalculateTrajectory(rigidbody.velocity, ball.Speed);

                uiManager.SpawnStringText(collision.collider.transform.position, ball.BallState);
            }
        }

        /// <summary>
        /// Unity's Mathf.Sign gives 1 for zero or positive input, so a vector with y &gt;= 0 is
        /// flipped and one with y &lt; 0 is kept. The result is pulled 50–100% toward down,
        /// normalized and scaled to speed. Example: (3,4) at speed 5 flips to (-3,-4); with a pull
        /// of 0.5 it becomes (-1.5,-2.5), about (-0.51,-0.86)·5.
        /// </summary>
        Vector2 RecalculateTrajectory(Vector2 inputVector, float speed)
        {
            inputVector *= Mathf.Sign(inputVector.y) != 1 ? 1 : -1;
            return (Vector2.Lerp(inputVector, Vector2.down, .5f + (Random.value / 2)).normalized) * speed;
        }

        /// <summary>
        /// Opens a burst only if none is open, then gives it one more second.
        /// </summary>
        void PlayZoneClicked()
        {
            if (clickingStartTime == 0f)
            {
                clickingStartTime = Time.time;
            }

            clickingTimer = 1f;
        }

        /// <summary>
        /// Clamps the counter between 0 and the cap. A hit that crosses the threshold adds a
        /// 3-point bonus after the clamp: with 5 balls, going from 39 to 40 leaves 43. It then
        /// restarts the 2 s slow-drain window.
        /// </summary>
        void AddBallHit()
        {
            var oldHitsCount = currentHitsCount;
            currentHitsCount = Mathf.Clamp(currentHitsCount + 1,
                0, maxHitsPerfectState + (2f / 0.75f) * ballManager.UnlockedBallsCount);

            if (oldHitsCount < requiredHitsForPerfectState + 2 * ballManager.UnlockedBallsCount
                && currentHitsCount >= requiredHitsForPerfectState + 2 * ballManager.UnlockedBallsCount)
                currentHitsCount += 3f;

            UpdateCooldown();
            UpdateSlider();
        }

        /// <summary>
        /// Sets the slider to the counter's share of the cap. SetState runs only when the state
        /// actually changes, so its effects and sounds are not restarted every frame.
        /// </summary>
        void UpdateSlider()
        {
            float value = currentHitsCount / (maxHitsPerfectState + (2f / 0.75f) * ballManager.UnlockedBallsCount);
            perfectSlider.value = value;

            bool enterPerfectState = currentHitsCount >= (requiredHitsForPerfectState
                + 2 * ballManager.UnlockedBallsCount);

            if (enterPerfectState && StringState != StringState.Perfect)
            {
                SetState(StringState.Perfect);
            }
            else if (!enterPerfectState && StringState != StringState.Common)
            {
                SetState(StringState.Common);
            }

        }

        void UpdateCooldown()
        {
            perfectTimer = 2;
        }

        public void SetState(StringState state)
        {
            StringState = state;
            switch (state)
            {
                case StringState.Common:
                    ps.Stop();
                    perfectSlider.fillRect.GetComponent<Image>().color = commonColor;
                    staticStringColor = Color.white;
                    movingStringColor = Color.white * 0.4f;
                    stringMaterial.color = staticStringColor;
                    staticStringMaterial.color = staticStringColor;
                    ToggleBlur(false);
                    ToggleSlider(false);
                    break;

                case StringState.Perfect:
                    // Shows the first-time text and starts the repeat timer.
                    ShowPerfectText(true);
                    ps.Play();
                    perfectSlider.fillRect.GetComponent<Image>().color = perfectColor;
                    staticStringColor = perfectStringColor;
                    movingStringColor = perfectStringDarkColor;
                    stringMaterial.color = staticStringColor;
                    staticStringMaterial.color = staticStringColor;
                    ToggleBlur(true);
                    ToggleSlider(true);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Every showing picks a new random delay before the next one.
        /// </summary>
        void ShowPerfectText(bool firstTime)
        {
            uiManager.ShowPerfectText(firstTime);
            perfectTextTimer = Random.Range(6f, 12f);
        }

        /// <summary>
        /// On entry, the flame grows to 2 over 0.4 s, then pulses between that size and 1.8
        /// forever. Both tweens share an id, so a single Kill stops both. On exit, the flame
        /// shrinks back to 1 and the fire blur is hidden only when that tween ends.
        /// </summary>
        void ToggleSlider(bool active)
        {
            if (active)
            {
                SfxManager.instance.PlaySingle("Perfect Flame Activation");
                DOTween.Kill("fire scale");
                SfxManager.instance.PlayIdleFire();
                fireImage.DOScale(new Vector3(2f, 2f, 1), 0.4f)
                    .SetId("fire scale");
                fireImage.DOScale(new Vector3(1.8f, 1.8f, 1), 0.15f)
                    .SetDelay(0.4f)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetId("fire scale");

                fireBlur.SetActive(true);
            }
            else
            {
                DOTween.Kill("fire scale");
                SfxManager.instance.StopIdleFire();
                fireImage.DOScale(new Vector3(1f, 1f, 1), 0.4f)
                    .SetId("fire scale")
                    .OnComplete(() => { fireBlur.SetActive(false); });
            }
        }

        /// <summary>
        /// Only the y scale animates, while width stays at 1.12. On entry the main blur opens to
        /// 0.25 height and pulses toward 0.15, and the background blur opens to 0.5 and pulses
        /// toward 0.4. On exit both close to zero height and are deactivated when their tweens
        /// complete. The foreground blur is just switched on or off.
        /// </summary>
        void ToggleBlur(bool active)
        {
            if (active)
            {
                DOTween.Kill("blur scale");
                blurTransform.gameObject.SetActive(true);
                blurTransform.DOScale(new Vector3(1.12f, 0.25f, 1f), 0.4f)
                    .SetId("blur scale");
                blurTransform.DOScale(new Vector3(1.12f, 0.15f, 1f), 0.25f)
                    .SetDelay(0.4f)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetId("blur scale");

                backgroundBlurTransform.gameObject.SetActive(true);
                backgroundBlurTransform.DOScale(new Vector3(1.12f, 0.5f, 1f), 0.4f)
                    .SetId("blur scale");
                backgroundBlurTransform.DOScale(new Vector3(1.12f, 0.4f, 1f), 0.25f)
                    .SetDelay(0.4f)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetId("blur scale");

                foregroundBlurTransform.gameObject.SetActive(true);
            }
            else
            {
                DOTween.Kill("blur scale");
                blurTransform.DOScale(new Vector3(1.12f, 0, 1f), 0.4f)
                    .OnComplete(() => { blurTransform.gameObject.SetActive(false); })
                    .SetId("blur scale");
                backgroundBlurTransform.DOScale(new Vector3(1.12f, 0, 1f), 0.4f)
                    .OnComplete(() => { backgroundBlurTransform.gameObject.SetActive(false); })
                    .SetId("blur scale");

                foregroundBlurTransform.gameObject.SetActive(false);
            }
        }
    }
}
