/*
 * Runs the breakable floor of each level. Balls that hit it deal damage, and a health value drawn
 * from the saved level and progress decides how many tiles crumble away, with particles tinted
 * from the floor texture. Between them, three collections hold every generated tile: columns holds
 * the tiles still standing, animatedColumns holds crumbled ones at their Column/Row slot, and
 * endAnimationTiles holds gaps cut at generation. When damage reaches the remaining health, the
 * level advances and ResetFloor gathers all tiles back into a fresh grid for the next level. Balls
 * leaving the floor are sent back upward.
 */
using Assets.Scripts.Balls;
using Assets.Scripts.Managers;
using System.Collections.Generic;
using System.Linq;
using JalroTra.Haptic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;
using System;

namespace Assets.Scripts.Objects
{
    public class Floor : MonoBehaviour
    {
        #region Fields
        [SerializeField] private Sprite tileSprite;
        [SerializeField] private Transform tileContainer;
        [SerializeField] private Sprite[] floorSprites;
        [SerializeField] private SpriteRenderer backgroundSprite;
        [SerializeField] private ParticleSystem tileParticleSystem;

        /// <summary>
        /// Standing tiles per column, compacted so that list positions stop matching grid
        /// coordinates once gaps are cut. AnimateTiles always takes a column's last entry.
        /// </summary>
        private List<List<Tile>> columns = new List<List<Tile>>();
        /// <summary>
        /// Same shape as the full grid after culling, indexed by each tile's Column and Row.
        /// Crumbled tiles wait here until ResetFloor reuses them.
        /// </summary>
        private List<List<Tile>> animatedColumns = new List<List<Tile>>();
        /// <summary>
        /// Tiles cut out by PopulateIslands. They are animated away and returned to the grid only
        /// on reset.
        /// </summary>
        private Queue<Tile> endAnimationTiles = new Queue<Tile>();
        private int currentTextureIndex;
        private double maxHealth;
        private double health;
        private Plane[] cameraPlanes;
        /// <summary>
        /// Standing tiles at level start, so that maxHealth / tilesCount is the health worth of one
        /// tile.
        /// </summary>
        private int tilesCount;
        /// <summary>
        /// Largest tilt from vertical, in degrees, given to a bouncing ball.
        /// </summary>
        private const float MaxAngle = 45;
        /// <summary>
        /// Carry-over from hits too small to remove a whole tile on their own.
        /// </summary>
        private double accumulatedDamage;
        private GameManager gameManager;
        private UIManager uiManager;
        private BallManager ballManager;
        /// <summary>
        /// Set by OnNoAdsBuy so that the next reset recomputes the camera frustum and culls tiles
        /// again.
        /// </summary>
        private bool noAdsBoughtMidGame;
        #endregion Fields

        private void Awake()
        {
            gameManager = FindObjectOfType<GameManager>();
            uiManager = FindObjectOfType<UIManager>();
            ballManager = FindObjectOfType<BallManager>();
        }
        private void Start()
        {
            // maxHealth must be set before health, and cameraPlanes before GenerateTiles, because
            // tile culling tests against them. LevelProgress is the saved fraction of health left,
            // so a floor that was half broken resumes at half health.
            ChangeFloor(currentTextureIndex);
            maxHealth = GetMaxHealth();
            health = ProgressManager.ProgressData.LevelProgress * maxHealth;
            cameraPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
            GenerateTiles();
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.collider.tag == "Ball")
            {
                var ball = collision.collider.GetComponent<Ball>();

                var damage = ball.GetDamage();
                // Combo and Perfect balls differ only in haptic strength. Both get the 1.3 bonus
                // when the string is Perfect, so a damage of 10 becomes 13, while other states
                // deal plain damage.
                if (ball.BallState == BallState.Combo)
                {
                    if (SfxManager.IsVibrationEnabled)
                        HapticManager.Impact(ImpactFeedback.Medium);

                    if (StringObject.StringState == StringState.Perfect)
                        damage *= 1.3;
                }
                else if (ball.BallState == BallState.Perfect)
                {
                    if (SfxManager.IsVibrationEnabled)
                        HapticManager.Impact(ImpactFeedback.Heavy);

                    if (StringObject.StringState == StringState.Perfect)
                        damage *= 1.3;
                }

                uiManager.SpawnDamageText(ball, damage);
                TakeDamage(damage);
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            var ball = collision.collider.GetComponent<Ball>();
            if (collision.collider.tag == "Ball")
            {
                var rb = ball.GetComponent<Rigidbody2D>();
                // Replaces the bounce with a fresh upward velocity at the ball's own speed.
                rb.velocity = RecalculateTrajectory(rb.velocity, ball.Speed);

            }
        }

        private Vector2 RecalculateTrajectory(Vector2 inputVector, float speed)
        {
            // Positive Z rotation turns Vector2.up toward the left. A ball moving left (x <= 0)
            // therefore gets (-0.71, 0.71), and one moving right gets the mirror, so the
            // horizontal direction is kept. Lerping toward straight up by a random amount, then
            // normalizing, picks a tilt between 0 and 45 degrees.
            var vecConstrainX = inputVector.x <= 0 ? 1 : -1;
            Vector2 vecAbsolute = Quaternion.Euler(0, 0, vecConstrainX * MaxAngle) * Vector2.up;
            var newVec = Vector2.Lerp(vecAbsolute, Vector2.up, Random.value);
            return newVec.normalized * speed;
        }

        private double GetMaxHealth()
        {
            // Hand-set values for levels 1 to 4, then bands of compound growth, each starting
            // where the previous band ended. Level 6 gives 300 * 1.5^2 = 675, level 11 gives 300 *
            // 1.5^6 * 1.3, and level 81 continues at 1.15 per level.
            var level = ProgressManager.ProgressData.Level;
            if (level == 1)
                return 15;
            if (level == 2)
                return 50;
            if (level == 3)
                return 100;
            if (level == 4)
                return 300;
            if (level >= 5 && level < 11)
                return 300 * Mathf.Pow(1.5f, ProgressManager.ProgressData.Level - 4);
            if (level >= 11 && level < 21)
                return 300 * Mathf.Pow(1.5f, 6) * Mathf.Pow(1.3f, ProgressManager.ProgressData.Level - 10);
            if (level >= 21 && level < 27)
                return 300 * Mathf.Pow(1.5f, 6) * Mathf.Pow(1.3f, 10) * Mathf.Pow(1.2f, ProgressManager.ProgressData.Level - 20);
            if (level >= 27 && level < 81)
                return 300 * Mathf.Pow(1.5f, 6) * Mathf.Pow(1.3f, 10) * Mathf.Pow(1.2f, 6) * Mathf.Pow(1.1f, ProgressManager.ProgressData.Level - 26);
            return 300 * Mathf.Pow(1.5f, 6) * Mathf.Pow(1.3f, 10) * Mathf.Pow(1.2f, 6) * Mathf.Pow(1.1f, 54) * Mathf.Pow(1.15f, ProgressManager.ProgressData.Level - 80);
        }

        private void TakeDamage(double damage)
        {
            uiManager.DamageDealt(damage);
            // A killing blow pays out only the health that was left, not the whole hit.
            // IncrementLevel runs before ResetFloor because the reset reads the new level for
            // maxHealth. Afterwards health equals maxHealth, so the progress saved below is 1.
            if (damage >= health)
            {
                SfxManager.instance.PlaySingle("Ground Destruction");
                uiManager.CollectFloorMoney(maxHealth);
                gameManager.AccumulateMoney(health);
                ProgressManager.IncrementLevel();
                ResetFloor();
                uiManager.UpdateLevel();
                ballManager.UpdatePanels();
            }
            else
            {
                // Tiles removed in proportion to the damage. With maxHealth 100 and 200 tiles, a
                // hit of 3 removes 6 tiles.
                var countToAnimate = Mathf.FloorToInt((float)(damage / maxHealth) * tilesCount);
                // Hits worth less than one tile are pooled instead. With one tile worth 0.5, two
                // hits of 0.3 remove nothing, then one tile, leaving 0.1 carried over. The
                // fraction left from larger hits is not carried.
                if (countToAnimate == 0)
                {
                    accumulatedDamage += damage;
                    countToAnimate = Mathf.FloorToInt((float)(accumulatedDamage / (maxHealth / tilesCount)));
                    accumulatedDamage -= (countToAnimate * (maxHealth / tilesCount));
                }
                AnimateTiles(countToAnimate);
                health -= damage;
                gameManager.AccumulateMoney(damage);
            }
            ProgressManager.UpdateLevelProgress((float)(health / maxHealth));
            uiManager.UpdateLevelBar();
        }

        private void ChangeFloor(int index)
        {
            backgroundSprite.sprite = floorSprites[index];
        }

        private void GenerateTiles()
        {
            // The value serves both as tile scale and as grid spacing, before the container is
            // shrunk.
            var tileOffset = 25;
            // 2048 / 25 rounds up to 82 screen columns. Each entry in `columns` is one vertical
            // column.
            var columnCount = Mathf.CeilToInt(2048 / (float)tileOffset);
            for (var i = 0; i < columnCount; i++)
            {
                columns.Add(new List<Tile>());
            }

            var localScale = new Vector3(tileOffset, tileOffset, 1);
            var tileSize = tileSprite.bounds.size.x * tileOffset;
            var origin = transform.position + new Vector3(-GetComponent<BoxCollider2D>().bounds.extents.x + tileSize / 2,
                backgroundSprite.bounds.extents.y - tileSize / 2, 0);

            // The first two rows are added with y = 1 before y = 0, so list entry 0 of each column
            // is the tile at grid row 1.
            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 1; y >= 0; y--)
                {
                    columns[x].Add(GenerateSprite(x, y, origin, tileSize, localScale));
                }
            }

            for (int x = 0; x < columnCount; x++)
            {
                // Rows 2 and 3 are skipped, leaving a two-row gap between the top strip and the 11
                // lower rows.
                for (var y = 4; y < 15; y++)
                {
                    columns[x].Add(GenerateSprite(x, y, origin, tileSize, localScale));
                }

            }

            // Scaling the container moves and shrinks the tiles already placed in it. Culling has
            // to come after this, since it tests rendered bounds.
            tileContainer.localScale = new Vector3(0.41604f, 0.41604f, 0);
            RemoveOutOfFrustumTiles();
            // Row and Column are assigned from list positions right after culling and before
            // compaction. That is why animatedColumns, built next on the same shape, can be
            // indexed by them.
            SetTileValues();
            PopulateAnimatedColumnsCollection();
            // Must follow PopulateAnimatedColumnsCollection, because it removes entries and empty
            // columns, after which the grid shape is lost.
            PopulateIslands();

            tilesCount = columns.Sum(x => x.Count);
        }

        private void PopulateIslands()
        {
            var columnCount = columns.Count;
            var tileRowCount = columns[0].Count;
            var removalChance = 0.3f;
            for (int j = 0; j < 2; j++)
            {
                // Top strip, rows 0 and 1: base chance 0.4 for row 0 and 0.3 for row 1. Removed
                // tiles are nulled in place, so later neighbours see the gap and are likelier to
                // extend it into runs.
                var rowRemovalChance = removalChance + (1 - j) * 0.1f;
                for (int i = 0; i < columnCount; i++)
                {
                    var rollTile = Random.value;
                    // A row-1 tile can be removed only when the tile above it is gone: 0.6 if its
                    // west neighbour is also gone, otherwise 0.3.
                    if (j > 0)
                    {
                        if (columns[i][Mathf.Max(0, j - 1)] == null && //north cell
                            columns[Mathf.Max(0, i - 1)][j] == null) //west cell
                        {
                            if (rollTile < rowRemovalChance + 0.3f)
                                MoveToOnEndCollection(i, j);
                        }
                        else if (columns[i][Mathf.Max(0, j - 1)] == null && rollTile < rowRemovalChance)
                        {
                            MoveToOnEndCollection(i, j);
                        }
                    }
                    else if (columns[Mathf.Max(0, i - 1)][j] == null && rollTile < rowRemovalChance + 0.4f)
                    {
                        MoveToOnEndCollection(i, j);
                    }
                    else if (rollTile < rowRemovalChance - 0.3f)
                    {
                        MoveToOnEndCollection(i, j);
                    }
                }
            }
            for (int j = 2; j < tileRowCount; j++)
            {
                // The lower block thins with depth: the base is 0.4 at row 2, 0.3 at row 4 and 0
                // at row 10. Below row 2 a tile needs a removed tile above it. At row 4 that gives
                // 1.0 with the west neighbour also gone, or 0.6 without it.
                var rowRemovalChance = removalChance + 0.1f - (j - 2) * 0.05f;
                for (int i = 0; i < columnCount; i++)
                {
                    var rollTile = Random.value;
                    if (j > 2)
                    {
                        if (columns[i][Mathf.Max(2, j - 1)] == null && //north cell
                            columns[Mathf.Max(0, i - 1)][j] == null) //west cell
                        {
                            if (rollTile < rowRemovalChance + 0.7f)
                                MoveToOnEndCollection(i, j);
                        }
                        else if (columns[i][Mathf.Max(2, j - 1)] == null && rollTile < rowRemovalChance + 0.3f)
                        {
                            MoveToOnEndCollection(i, j);
                        }
                    }
                    else if (columns[Mathf.Max(0, i - 1)][j] == null && rollTile < rowRemovalChance + 0.5f)
                    {
                        MoveToOnEndCollection(i, j);
                    }
                    else if (rollTile < rowRemovalChance - 0.3f)
                    {
                        MoveToOnEndCollection(i, j);
                    }
                }
            }
            // Compaction drops the nulled slots and any column left empty, so AnimateTiles never
            // draws an empty column.
            foreach (var column in columns)
            {
                column.RemoveAll(x => x == null);
            }
            columns = columns.Where(x => x.Count > 0).ToList();
        }

        private void MoveToOnEndCollection(int x, int y)
        {
            var tile = columns[x][y];
            columns[x][y] = null;
            endAnimationTiles.Enqueue(tile);
        }

        private void PopulateAnimatedColumnsCollection()
        {
            for (int i = 0; i < columns.Count; i++)
            {
                animatedColumns.Add(new List<Tile>());
                for (int j = 0; j < columns[i].Count; j++)
                {
                    // Slots start null and are filled as tiles crumble, by AnimateTiles and by
                    // ResetFloor.
                    animatedColumns[i].Add(null);
                }
            }
        }

        private void SetTileValues()
        {
            for (int i = 0; i < columns.Count; i++)
            {
                for (int j = 0; j < columns[i].Count; j++)
                {
                    var tile = columns[i][j];
                    tile.SetValues(j, i);
                }
            }
        }

        private void RemoveOutOfFrustumTiles()
        {
            var colCount = columns.Count;
            for (int i = colCount - 1; i >= 0; i--)
            {
                var rowCount = columns[i].Count;
                for (int j = rowCount - 1; j >= 0; j--)
                {
                    // Walks backward so that RemoveAt does not shift entries not yet visited.
                    if (!GeometryUtility.TestPlanesAABB(cameraPlanes, columns[i][j].GetComponent<SpriteRenderer>().bounds))
                    {
                        Destroy(columns[i][j].gameObject);
                        columns[i].RemoveAt(j);
                    }
                }
                if (columns[i].Count == 0)
                {
                    columns.RemoveAt(i);
                }
            }
        }

        private Tile GenerateSprite(int x, int y, Vector3 origin, float offset, Vector3 scale)
        {
            var spriteGameObject = new GameObject();
            spriteGameObject.transform.SetParent(tileContainer);
            spriteGameObject.transform.position = origin + new Vector3(x * offset, -y * offset, 0f);
            spriteGameObject.transform.localScale = scale;
            var spriteRenderer = spriteGameObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = tileSprite;
            spriteRenderer.sortingLayerName = "Floor";
            var result = spriteGameObject.AddComponent<Tile>();

            return result;
        }

        /// <summary>
        /// Set to null only inside ResetFloor.
        /// </summary>
        private void AnimateTiles(int count)
        {
            if (columns == null)
                return;

            var totalCount = columns.Sum(x => x.Count);
            // Clamped to the tiles still standing. Once none are left, the loop does nothing.
            if (totalCount < count) count = totalCount;

            for (int i = 0; i < count; i++)
            {
                var randomColumnIndex = Random.Range(0, columns.Count);
                var column = columns[randomColumnIndex];
                // Takes the column's last remaining entry.
                var lastTileInColumn = column.Last();

                Animate(lastTileInColumn, false);

                columns[randomColumnIndex].RemoveAt(column.Count - 1);
                // Empty columns are dropped so that later draws in this loop and later hits pick
                // only columns with tiles.
                if (columns[randomColumnIndex].Count == 0)
                {
                    columns.Remove(column);
                }
                animatedColumns[lastTileInColumn.Column][lastTileInColumn.Row] = lastTileInColumn;
            }
        }

        private void Animate(Tile tile, bool isResetting)
        {
            tile.Animate();
            tileParticleSystem.transform.position = tile.transform.position;

            // Samples the centre of the tile's 25-pixel cell in the floor texture, whose pixel
            // rows count from the bottom. Column 3, Row 5 reads pixel (87, 188).
            var xIndex = (tile.Column * 25) + 12;
            var yIndex = ((15 - tile.Row) * 25) - 12;
            if (tile.Row > 1)
            {
                // Rows past 1 sit below the two-row gap, two cells' worth (50 px) lower.
                yIndex -= 50;
            }

            var main = tileParticleSystem.main;
            var startSpeed = main.startSpeed;
            // Reset bursts fly faster than damage bursts.
            startSpeed.constantMax = isResetting ? 10 : 5.5f;
            main.startSpeed = startSpeed;
            main.startColor = floorSprites[currentTextureIndex].texture.GetPixel(xIndex, yIndex);
            tileParticleSystem.Emit(6);
        }

        public void ResetFloor()
        {
            // Standing tiles are moved to their grid slots without particles.
            for (var i = 0; i < columns.Count; i++)
            {
                for (var j = 0; j < columns[i].Count; j++)
                {
                    if (columns[i][j] == null)
                    {
                        continue;
                    }
                    var tile = columns[i][j];
                    columns[i][j] = null;
                    animatedColumns[tile.Column][tile.Row] = tile;
                }
            }

            columns = null;
            // Gap tiles are animated out and returned to their slots. Every slot must now hold a
            // tile, because the loop below calls ResetTile without a null check.
            while (endAnimationTiles.Count > 0)
            {
                var tile = endAnimationTiles.Dequeue();
                Animate(tile, true);
                animatedColumns[tile.Column][tile.Row] = tile;
            }

            Camera.main.DOShakePosition(0.3f, 0.15f, 40, 90, true);
            // SetUpdate(true) runs the tween on unscaled time, since it slows Time.timeScale
            // itself to 0.1 over 0.2 s. The 0.3 s delay matches the shake, and the level-passed
            // screen appears once it is done.
            DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0.1f, 0.2f)
                .SetUpdate(true)
                .SetDelay(0.3f)
                .OnComplete(() => uiManager.ShowLevelPassed());

            foreach (var column in animatedColumns)
            {
                foreach (var tile in column)
                {
                    tile.ResetTile();
                }
            }
            // The filled grid becomes the new standing set and gets a fresh, empty animated grid.
            columns = animatedColumns;
            animatedColumns = new List<List<Tile>>();

            if (noAdsBoughtMidGame)
            {
                cameraPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
                RemoveOutOfFrustumTiles();
                SetTileValues();
                noAdsBoughtMidGame = false;
            }

            PopulateAnimatedColumnsCollection();
            PopulateIslands();

            tilesCount = columns.Sum(x => x.Count);

            // Cycles the floor art: with 3 sprites, index 2 goes back to 0.
            currentTextureIndex = (currentTextureIndex + 1) % floorSprites.Length;
            ChangeFloor(currentTextureIndex);
            maxHealth = GetMaxHealth();
            health = maxHealth;
            accumulatedDamage = 0;
            // The level was already incremented, so Level - 1 is the one just completed.
            AnalyticsManager.instance.LevelComplete(ProgressManager.GetUnlockedPrestigeCount(), ProgressManager.ProgressData.Level - 1);
        }

        public void OnNoAdsBuy()
        {
            noAdsBoughtMidGame = true;
        }
    }
}
