/*
 * Drives one ball. Setup copies its stats from a BallScriptableObject. The ball prices and applies
 * its own upgrades and reports damage through a calculator that the asset chooses. Collisions feed
 * its combo cycle: HitString raises the state from Common to Combo to Perfect, and each step
 * brings more speed and a longer trail. A floor hit while in Combo or Perfect clears the flag that
 * allows the next raise. A Perfect string turns on a fire effect and swaps the trail gradient
 * until the next floor hit. Setup must run before any stat, price or damage call, since those read
 * the asset and calculator it stores.
 */
using Assets.Scripts.Balls.PrestigeBalls;
using Assets.Scripts.Managers;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gradient = UnityEngine.Gradient;

namespace Assets.Scripts.Balls
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class Ball : MonoBehaviour
    {
        public BallType BallType { get; private set; }
        /// <summary>
        /// Changed only through SetState.
        /// </summary>
        public BallState BallState { get; private set; } = BallState.Common;

        public int Level { get; private set; }
        public double BasePrice { get; private set; }
        public float CostMultiplier { get; private set; }

        public double BaseDamage { get; private set; }
        public float DamageMultiplier { get; private set; }
        public float Speed => speed;
        public int Id { get; private set; }

        public int RequiredLevel => ballSO.levelToOpen;
        public Sprite BallImage => ballSO.sprite;
        public string Description => ballSO.description;
        
        public CalculationType CalculationType => ballSO.calculationType;

        private SpriteRenderer spriteRenderer;
        private Rigidbody2D body2D;
        private float speed;
        /// <summary>
        /// Set by the first HitString call so that repeated string contacts raise the state only
        /// once. It is cleared again by a floor hit while in Combo or Perfect.
        /// </summary>
        private bool hitString = false;
        private BallScriptableObject ballSO;
        private DamageCalculation damageCalculator;

        [SerializeField] private ParticleSystem stringHitParticleSystem;
        [SerializeField] private ParticleSystem floorHitParticleSystem;
        [SerializeField] private float commonSpeed = 12f;
        [SerializeField] private float comboSpeed = 18f;
        [SerializeField] private float perfectSpeed = 24f;
        private TrailRenderer trail;
        [SerializeField] private GameObject fireHitGameobject;
        [SerializeField] private Gradient perfectTrailColor;
        [SerializeField] private GameObject whiteSpriteGameobject;

        /// <summary>
        /// Maps level thresholds to their damage multiplier and is rebuilt from the asset's list on
        /// each Setup.
        /// </summary>
        private Dictionary<int, double> damageMultiplierDictionary = new Dictionary<int, double>();

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            body2D = GetComponent<Rigidbody2D>();
            trail = GetComponent<TrailRenderer>();
        }

        private void Start()
        {
            speed = commonSpeed;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.collider.tag == "Floor")
            {
                // The shared floor particle system is moved to the first contact point before
                // emitting, so the puff appears where the ball landed.
                floorHitParticleSystem.transform.position = collision.contacts[0].point;
                floorHitParticleSystem.Emit(1);

                // Clearing the flag only here re-arms HitString, so one bounce cycle allows one
                // state raise.
                if (BallState == BallState.Perfect || BallState == BallState.Combo)
                    hitString = false;

                // Undoes the Perfect-string fire effect and restores the asset's own trail
                // gradient.
                if (fireHitGameobject.activeSelf)
                {
                    fireHitGameobject.SetActive(false);
                    trail.colorGradient = ballSO.trailColor;
                }

                SfxManager.instance.PlaySingle(BallType == BallType.Prestige ? "Prestige Ground Hit" : "Ground Hit");
            }
            else if (collision.collider.tag == "String")
            {
                stringHitParticleSystem.Emit(1);

                // Only a string in its Perfect state lights the fire effect. This handler does not
                // change BallState; that happens in HitString.
                if (Objects.StringObject.StringState == Objects.StringState.Perfect)
                {
                    fireHitGameobject.SetActive(true);
                    trail.colorGradient = perfectTrailColor;
                }
            }
        }

        public void Setup(int id, BallScriptableObject ballSO, int level)
        {
            this.ballSO = ballSO;
            Id = id;
            BallType = ballSO.ballType;
            spriteRenderer.sprite = ballSO.sprite;
            Level = level;
            BasePrice = ballSO.basePrice;
            BaseDamage = ballSO.baseDamage;
            CostMultiplier = ballSO.costMultiplier;
            DamageMultiplier = ballSO.damageMultiplier;
            trail.colorGradient = ballSO.trailColor;
            var main = stringHitParticleSystem.main;
            main.startColor = ballSO.stringHitColor;
            main = floorHitParticleSystem.main;
            main.startColor = ballSO.floorHitColor;
            // Cleared first so a repeated Setup does not collide with old keys. Dictionary.Add
            // throws on a repeated level, so the asset's entries need distinct levels.
            damageMultiplierDictionary.Clear();
            foreach (BallScriptableObject.MultiplierEntry entry in ballSO.damageMultiplierDictionary)
                damageMultiplierDictionary.Add(entry.level, entry.multiplier);
            // Each ball gets the calculator made for its asset's CalculationType, and GetDamage
            // uses it.
            damageCalculator = ballSO.CreateDamageCalculator();
        }

        public double GetTotalMultipliersForLevel()
        {
            // Multiplies every multiplier whose level has been reached, starting from 1. With the
            // default entries at Level 120, levels 25, 50 and 100 apply, giving 2 × 2 × 2 = 8.
            // Below 25 the result is 1.
            return damageMultiplierDictionary.Where(element => element.Key <= Level)
                                             .Aggregate(1d, (a, kvp) => a * kvp.Value);
        }

        public bool HasMultiplierLeft()
        {
            // True while some threshold lies above the current level. The two methods below need
            // this to be true, because First throws on an empty sequence.
            return damageMultiplierDictionary.Any(x => x.Key > Level);
        }

        public float GetNextMultiplierProgress()
        {
            // The last reached threshold, or 0 from the default pair when none is reached yet.
            // Last and First follow the dictionary's enumeration order.
            int previousValue = damageMultiplierDictionary.Where(element => element.Key <= Level).LastOrDefault().Key;
            int nextValue = damageMultiplierDictionary.Where(element => element.Key > Level).First().Key;
            // The fraction of the way between the two thresholds. With the default entries, Level
            // 30 gives (30 − 25) / (50 − 25) = 0.2, and Level 10 gives (10 − 0) / 25 = 0.4.
            // Exactly on a threshold the result is 0.
            return (Level - previousValue) / (float)(nextValue - previousValue);
        }

        public string GetNextMultiplierText()
        {
            // Shows the next multiplier, for example X2 with the default entries.
            return "X" + damageMultiplierDictionary.Where(element => element.Key > Level).First().Value;
        }

        public void Upgrade()
        {
            // The price is taken at the current level, before the increment, so the player pays
            // for the level being bought.
            ProgressManager.SubtractMoney(GetPrice());
            Level++;

            ProgressManager.UpgradeBall(Id, BallType);

            if (BallType == BallType.Prestige)
                AnalyticsManager.instance.PrestigeUpgrade(ProgressManager.GetUnlockedPrestigeCount(), Id, Level);
            else
                AnalyticsManager.instance.CommonUpgrade(ProgressManager.GetUnlockedPrestigeCount(), Id, Level);

            whiteSpriteGameobject.SetActive(true);
            // Killing by this ball's id restarts the 0.1 s flash on rapid upgrades. Without it, an
            // older delayed call could hide the sprite early.
            DOTween.Kill(whiteSpriteGameobject);
            DOVirtual.DelayedCall(0.1f, () => whiteSpriteGameobject.SetActive(false)).SetId(whiteSpriteGameobject);

            stringHitParticleSystem.Emit(1);
        }

        public void SetState(BallState state)
        {
            BallState = state;

            // Each state sets speed and trail length. Prestige balls get twice the trail time of
            // other balls in every state.
            switch (BallState)
            {
                case BallState.Common:
                    speed = commonSpeed;
                    trail.time = BallType == BallType.Prestige ? 0.2f : 0.1f;
                    break;

                case BallState.Combo:

                    // Haptics fire only when vibration is enabled in SfxManager.
                    if (SfxManager.IsVibrationEnabled)
                        JalroTra.Haptic.HapticManager.Impact(JalroTra.Haptic.ImpactFeedback.Light);

                    trail.time = BallType == BallType.Prestige ? 0.4f : 0.2f;
                    speed = comboSpeed;
                    break;

                case BallState.Perfect:

                    if (SfxManager.IsVibrationEnabled)
                        JalroTra.Haptic.HapticManager.Impact(JalroTra.Haptic.ImpactFeedback.Medium);

                    trail.time = BallType == BallType.Prestige ? 1f : 0.5f;

                    speed = perfectSpeed;
                    break;
            }
        }

        public void HitString()
        {
            // Ignored until a floor hit clears the flag, so one bounce raises the state at most
            // once.
            if (hitString)
                return;
            hitString = true;

            switch (BallState)
            {
                case BallState.Common:
                    SetState(BallState.Combo);
                    break;

                case BallState.Combo:
                    SetState(BallState.Perfect);
                    break;

                // Perfect is the top state. Calling SetState again repeats its haptic and
                // reapplies the Perfect values.
                case BallState.Perfect:
                    SetState(BallState.Perfect);
                    break;
            }
        }

        public double GetDamage()
        {
            // Delegates to the asset's calculator and passes this ball to it.
            return damageCalculator.GetDamage(this);
        }

        public double GetPrice()
        {
            // Common balls use a fixed price table for levels 0 to 7 and then grow geometrically
            // from BasePrice.
            if (BallType == BallType.Common)
            {
                switch (Level)
                {
                    case 0:
                        return 1;

                    case 1:
                        return 5;

                    case 2:
                        return 10;

                    case 3:
                        return 15;

                    case 4:
                        return 25;

                    case 5:
                        return 50;

                    case 6:
                        return 100;

                    case 7:
                        return 150;

                    default:
                        // From level 8 the exponent starts at 1. For example, with BasePrice 200
                        // and CostMultiplier 1.1, level 9 costs 200 × 1.1² = 242. Mathf.Pow works
                        // in float, so the factor has float precision.
                        return BasePrice * Mathf.Pow(CostMultiplier, Level - 7);
                }
            }
            else
                return BasePrice * Mathf.Pow(CostMultiplier, Level);
        }

        public void Scale()
        {
            // Pops up to 0.9 for prestige or 0.6 otherwise over 0.1 s, then settles at 0.7 or 0.4
            // over another 0.1 s.
            transform.DOScale(BallType == BallType.Prestige ? 0.9f : 0.6f, 0.1f).OnComplete(() =>
            {
                transform.DOScale(BallType == BallType.Prestige ? 0.7f : 0.4f, 0.1f);
            });
        }
    }
}
