/*
 * Simulates fire on a ship as a grid of per-cell intensities centered on this transform, where any
 * value above zero means the cell burns. Each frame Update runs Spread, which randomly lights
 * neighbouring cells that CheckCanSpread allows, then Draw, which emits particles over burning
 * cells, then DoDamage, which sends fire and heat damage events to colliders in randomly picked
 * burning cells. Public methods ignite, fight, extinguish and search cells by world point or tile
 * coordinates, all converting through the same grid-to-transform mapping. Calls become no-ops once
 * the transform reads as destroyed, and Save and Load persist the intensity array.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SOLRETOR
{
	public class Fire : MonoBehaviourExtended, ILoadSave 
	{
		public int gridWidth = 32;
		public int gridHeight = 16;
		public ParticleSystem visualizer;
		/// <summary>
		/// Spread uses this as a per-frame chance of spreadSpeed / FireCellSize * deltaTime for
		/// each burning cell; 0.3 with cell size 1 at 0.02 s frames gives a 0.006 chance per cell
		/// per frame.
		/// </summary>
		public float spreadSpeed = 0.3f; // On average one tile in this many seconds
		[Tooltip("How much damage one fire cell does per second, on average")]
		public float damagePerSecond = 1.0f;
		
		/// <summary>
		/// Row-major: cell (x, y) lives at x + y * gridWidth. Read it through IntensityMap so its
		/// length matches the grid.
		/// </summary>
		float[] intensityMap; // 0.0 to 1.0
		ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams(); // Used for emitting particles from script

		/// <summary>
		/// Point on timer's clock up to which damage instances have been dealt; it advances in
		/// whole damage intervals so leftover time carries into the next frame.
		/// </summary>
		float prevDoDmgTime;
		float timer; // Used in DoDamage func

		/// <summary>
		/// The four orthogonal neighbours; fire never spreads diagonally.
		/// </summary>
		static Vector2[] spreadDirections = { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1) };

		public Ship Ship { get { return GetCachedComponent<Ship>(); } }

		/// <summary>
		/// Allocates lazily, and reallocates zeroed whenever the array is missing or its length no
		/// longer equals gridWidth * gridHeight, so a loaded array of the wrong size or a changed
		/// grid size drops all fire instead of indexing out of range.
		/// </summary>
		float[] IntensityMap {
			get {
				if(intensityMap == null || intensityMap.Length != gridWidth * gridHeight) {
					intensityMap = new float[gridWidth * gridHeight];
				}
				return intensityMap;
			}
		}

		void Awake()
		{
            PerFrameCache.InvalidateFireCache();
		}
		
		void Start()
		{
			// Turn off self-emission, we do it with script
			ParticleSystem.EmissionModule emission = visualizer.emission;
			emission.enabled = false;
		}

        /// <summary>
        /// Ignites the single cell under worldPos; a zero direction makes CheckCanSpread test that
        /// cell itself, so this fails if the cell already burns, holds no burnable collider, or is
        /// blocked. Points off the grid clamp to the nearest edge cell.
        /// </summary>
        public bool SetFireAt(Vector2 worldPos)
        {
			if(IsAlreadyDestroyed) { return false; }

			int index = WorldPointToArrayIndex(worldPos);
			int gridX = index % gridWidth;
			int gridY = index / gridWidth;
			int dummy = 0;

			if (CheckCanSpread(gridX, gridY, 0, 0, ref dummy))
			{
				IntensityMap[index] = 1.0f;
				return true;
			}

            return false;
        }

        /// <summary>
        /// Ignites cells whose centers lie within the radius shrunk by half a cell, rolling
        /// chancePerCell per cell, and returns how many were lit. With cell size 1 and radius 2 the
        /// squared limit is 1.5² = 2.25 over a 5×5 block, so the cell at offset (1,1), about 1.41
        /// away, qualifies but the one at (2,0) does not.
        /// </summary>
        public int SetFireAt(Vector2 worldPos, float radius, float chancePerCell)
		{
			if(chancePerCell <= 0.0f || IsAlreadyDestroyed) { return 0; }

			float cellSize = WorldRules.FireCellSize;
			float radiusDeflated = radius - 0.5f * cellSize;

			// Exact pos was asked
			if (radius <= 0) {
				if(chancePerCell >= 1.0f || SolretorRandom.value < chancePerCell) {
					return SetFireAt(worldPos) ? 1 : 0;
				} else {
					return 0;
				}
			}

			radiusDeflated *= radiusDeflated;
			int index = WorldPointToArrayIndex(worldPos);
			int gridX = index % gridWidth;
			int gridY = index / gridWidth;
			int amount = 0;
			int wholeCircleRadius = Mathf.CeilToInt(radius / cellSize);

			for (int y = -wholeCircleRadius; y <= wholeCircleRadius; ++y)
			{
				for (int x = -wholeCircleRadius; x <= wholeCircleRadius; ++x)
				{
					// dx holds the row and dy the column here, which is why the index is dy + dx *
					// gridWidth.
					int dx = gridY + y;
					int dy = gridX + x;
					// Is in grid?
					if (dx < 0 || dx >= gridHeight || dy < 0 || dy >= gridWidth) { continue; }
					int effectIndex = dy + dx * gridWidth;

					Vector2 cellPos = ArrayIndexToWorldPoint(effectIndex);

					if ((cellPos - worldPos).sqrMagnitude <= radiusDeflated)
					{
						if (chancePerCell >= 1.0f || SolretorRandom.value < chancePerCell)
						{
							int dummy = 0;
							if (CheckCanSpread(dy, dx, 0, 0, ref dummy))
							{
								IntensityMap[effectIndex] = 1.0f;
								++amount;
							}
						}
					}
				}
			}

			return amount;
		}

		/// <summary>
		/// Tries one uniformly random cell with no retry, so it returns false when that cell
		/// already burns or cannot burn.
		/// </summary>
		public bool SetFireAtRandomPos()
		{
			if(IsAlreadyDestroyed) { return false; }

			int index = SolretorRandom.Range(0, IntensityMap.Length);
			int gridX = index % gridWidth;
			int gridY = index / gridWidth;
			int dummy = 0;

			if (CheckCanSpread(gridX, gridY, 0, 0, ref dummy))
			{
				IntensityMap[index] = 1.0f;
				return true;
			}

			return false;
		}

		public bool IsOnFire()
		{
			if(IsAlreadyDestroyed) { return false; }

			for (int i = 0; i < IntensityMap.Length; ++i)
			{
				if (IntensityMap[i] > 0)
				{
					return true;
				}
			}

			return false;
		}
		
		public void ExtinguishFireAtInstantly(Vector2 worldPos)
		{
			if(IsAlreadyDestroyed) { return; }
			
			IntensityMap[WorldPointToArrayIndex(worldPos)] = 0;
		}
		
		/// <summary>
		/// Lowers the cell's intensity by the crewmember's skill-based speed times deltaTime,
		/// clamped to 0..1, and returns what remains; zero means the cell is out. Speed 0.5 at 0.02
		/// s frames removes 0.01 per frame, so a full cell takes 100 frames.
		/// </summary>
		public float FightFireAt(Vector2 worldPos, Crewmember c)
		{
			if(IsAlreadyDestroyed) { return 0; }
			
			float speed = WorldRules.FightFireSkillEffects.EffectiveSpeed(c);
			
			int index = WorldPointToArrayIndex(worldPos);
			
			float intensity = Mathf.Clamp01(IntensityMap[index] - speed * Time.deltaTime);
			IntensityMap[index] = intensity;
			return intensity;
		}

        /// <summary>
        /// Tile-coordinate form with an explicit speed; tiles off the grid return 0 and change
        /// nothing.
        /// </summary>
        public float FightFireAt(int tilex, int tiley, float speed)
        {
            if(tilex < 0 || tilex >= gridWidth || tiley < 0 || tiley >= gridHeight || IsAlreadyDestroyed) return 0;

            int index = tilex + tiley * gridWidth;
            float intensity = Mathf.Clamp01(IntensityMap[index] - speed * Time.deltaTime);
            IntensityMap[index] = intensity;
            return intensity;
        }

        /// <summary>
        /// Returns the first burning cell in scan order, not the Euclidean nearest: rows at
        /// vertical offset i go from 0 to feelRange, each across all horizontal offsets, so with
        /// feelRange 2 a fire two columns away in the same row wins over one a single row above.
        /// Offsets off the grid are skipped.
        /// </summary>
        public bool FindClosest(out Vector2 fireWorldPos, Vector3 worldPos, int feelRange)
        {
            if(IsAlreadyDestroyed || IntensityMap == null)
            {
                fireWorldPos = Vector2.zero;
                return false;
            }

            int index = WorldPointToArrayIndex(worldPos);
            int gridX = index % gridWidth;
            int gridY = index / gridWidth;

            for (int i = 0; i <= feelRange; ++i)
            {
                for (int yMul = -1; yMul <= 1; yMul += 2)
                {
                    for (int j = 0; j <= feelRange; ++j)
                    {
                        for (int xMul = -1; xMul <= 1; xMul += 2)
                        {
                            int x = gridX + j * xMul;
                            int y = gridY + i * yMul;
                            if(x < 0 || x >= gridWidth || y < 0 || y >= gridHeight) { continue; }

                            int indexCheck = Mathf.Clamp(y, 0, gridHeight - 1) * gridWidth + Mathf.Clamp(x, 0, gridWidth - 1);
                            if (IntensityMap[indexCheck] > 0)
                            {
                                fireWorldPos = ArrayIndexToWorldPoint(indexCheck);
                                return true;
                            }
                        }
                    }
                }
            }

            fireWorldPos = Vector3.zero;
            return false;
        }
        /// <summary>
        /// Same scan order in tile coordinates, but offsets past the edge are clamped onto border
        /// cells instead of skipped, so border cells may be checked more than once.
        /// </summary>
        public bool FindClosest(out int fireTileX, out int fireTileY, int tilex, int tiley, int feelRange)
        {
            int gridX = tilex;
            int gridY = tiley;

            if (gridX < 0 || gridX >= gridWidth || gridY < 0 || gridY >= gridHeight || IsAlreadyDestroyed)
            {
                fireTileX = 0;
                fireTileY = 0;
                return false;
            }

            for (int i = 0; i <= feelRange; ++i)
            {
                for (int yMul = -1; yMul <= 1; yMul += 2)
                {
                    for (int j = 0; j <= feelRange; ++j)
                    {
                        for (int xMul = -1; xMul <= 1; xMul += 2)
                        {
                            int x = Mathf.Clamp(gridX + j * xMul, 0, gridWidth - 1);
                            int y = Mathf.Clamp(gridY + i * yMul, 0, gridHeight - 1);

                            int indexCheck = y * gridWidth + x;
                            if (IntensityMap[indexCheck] > 0)
                            {
                                fireTileX = x;
                                fireTileY = y;
                                return true;
                            }
                        }
                    }
                }
            }

            fireTileX = 0;
            fireTileY = 0;
            return false;
        }

        /// <summary>
        /// Points off the grid clamp to the nearest edge cell, so this never indexes out of range.
        /// </summary>
        public float GetIntensity(Vector2 worldPos)
		{
			if(IsAlreadyDestroyed) { return 0; }
			
			return IntensityMap[WorldPointToArrayIndex(worldPos)];
		}

        public float GetIntensity(int tilex, int tiley)
        {
            if(tilex < 0 || tilex >= gridWidth || tiley < 0 || tiley >= gridHeight || IsAlreadyDestroyed) return 0;

            int index = tilex + tiley * gridWidth;
            return IntensityMap[index];
        }
		
		/// <summary>
		/// Cells lit by Spread are drawn and can be damaged in the same frame because of this
		/// order.
		/// </summary>
		void Update()
		{
			Spread();
			Draw();
			DoDamage();
		}
		
		// Modifies raycastCheckCount
		bool CheckCanSpread(int burningGridX, int burningGridY, int spreadDirX, int spreadDirY, ref int raycastCheckCount)
		{
			if(IsAlreadyDestroyed) { return false; }
			
			int destGridX = burningGridX + spreadDirX;
			int destGridY = burningGridY + spreadDirY;
			
			// Is in grid?
			if(destGridX < 0 || destGridX >= gridWidth ||
			   destGridY < 0 || destGridY >= gridHeight)
			{
				return false;
			}

			// Cannot spread where there's already fire
			if(IntensityMap[destGridX + destGridY * gridWidth] != 0)
			{
				return false;
			}

			++raycastCheckCount;

            // Nudged slightly off the exact cell center before the point overlap test.
            Vector2 targetPos = ArrayIndexToWorldPoint(destGridX + destGridY * gridWidth) + new Vector2(0.0001f, 0.0001f);
            
            // In case of furniture - Would it burn there?
            if(Physics2D.OverlapPointNonAlloc(targetPos, SolretorShared.Colliders1, (int)WorldRules.FireLayersThatBurn) <= 0)
            {
				return false;
			}
			
			++raycastCheckCount;
			
			Vector2 sourcePos = ArrayIndexToWorldPoint(burningGridX + burningGridY * gridWidth);
			Vector2 dirToTarget = targetPos - sourcePos;
			Vector2 dirToTargetNorm = dirToTarget.normalized;
			
			// Is spread blocked by some opaque object?
			if(Physics2D.RaycastNonAlloc(sourcePos, dirToTargetNorm, SolretorShared.RaycastHits1, dirToTarget.magnitude, (int)WorldRules.FireLayersThatDontBurn) > 0)
            {
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Walks every cell from a random starting offset, wrapping around, so when the per-frame
		/// check budget stops the loop early a different set of cells gets its turn next frame.
		/// Each attempt adds up to three to the count: up to two inside CheckCanSpread plus one
		/// here.
		/// </summary>
		void Spread()
		{
			float maxRaycastChecks = WorldRules.FireMaxRaycastChecksPerFrame;
			
			if(spreadSpeed > 0.0f)
			{
				float cellSize = WorldRules.FireCellSize;
				int mapLength = IntensityMap.Length;
				int offset = SolretorRandom.Range(0, mapLength);
				int raycastChecks = 0;

				for(int i = 0; i < mapLength; ++i)
				{
					int index = (i + offset) % mapLength;
					
					// Is there fire burning?
					if(IntensityMap[index] != 0 && Time.deltaTime < 0.2f)
					{
						if(SolretorRandom.value < spreadSpeed / cellSize * Time.deltaTime)
						{
							// Fire is burning
							int gridX = index % gridWidth;
							int gridY = index / gridWidth;
							
							// Pick random direction
							Vector2 dir = spreadDirections[SolretorRandom.Range(0, spreadDirections.Length)];
							int dirX = (int)dir.x;
							int dirY = (int)dir.y;	
							
							if(CheckCanSpread(gridX, gridY, dirX, dirY, ref raycastChecks))
							{
								// This is the neighbour CheckCanSpread just approved; its per-axis
								// bounds check rules out the row wrap a plain index offset would
								// allow.
								IntensityMap[index + dirX + dirY * gridWidth] = 1.0f;
							}

							++raycastChecks;

							if (raycastChecks >= maxRaycastChecks)
							{
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each burning cell emits one particle with chance FireParticleEmissionSpeed * deltaTime
		/// per frame, placed at the cell's local center plus a random offset within FireCellSize *
		/// FireRandomParticleOffset.
		/// </summary>
		void Draw()
		{
			float cellSize = WorldRules.FireCellSize;
			float emitSpeed = WorldRules.FireParticleEmissionSpeed;
			float randomOffset = WorldRules.FireRandomParticleOffset;
			
			int length = IntensityMap.Length;
			int offset = SolretorRandom.Range(0, length);
			
			// Draw fire particle?
			for(int i = 0; i < length; ++i)
			{
				// (We use offsetted index to emit particle on random position)
				int indexOffsetted = (i + offset) % length;

				if(IntensityMap[indexOffsetted] > 0)
				{
					Vector2 randomOffsetVector = SolretorRandom.insideUnitCircle * cellSize * randomOffset;
					ep.position = ArrayIndexToLocalPoint(indexOffsetted) + randomOffsetVector;
					
					if(Time.deltaTime < 0.2f && SolretorRandom.value < emitSpeed * Time.deltaTime)
					{
						visualizer.Emit(ep, 1);
					}
				}
			}
		}
		
		/// <summary>
		/// Spends damage as discrete instances: one interval is 1 / (cell count * damagePerSecond),
		/// so with 512 cells and 1 per second there are 512 picks per second over all cells and
		/// each burning cell is hit about once a second on average. A pick damages colliders only
		/// if its random cell burns.
		/// </summary>
		void DoDamage()
		{
			float cellSize = WorldRules.FireCellSize;
			float heatCellSize = WorldRules.HeatCellSize;
			
			// The heat share is clamped to 0..1 and fire takes the rest; a ratio of 0.3 gives 0.7
			// fire and 0.3 heat per hit.
			float heatDamageIntensity = Mathf.Clamp01(WorldRules.HeatDamageRatio);
			float fireDamageIntensity = 1.0f - heatDamageIntensity; 
			
			// Time in seconds between each one damage instance
			float damageFreq = 1.0f / (IntensityMap.Length * damagePerSecond);
			
			// Deal random damages
            int damageTimes = Mathf.FloorToInt((timer - prevDoDmgTime) / damageFreq);

            if (damageTimes > 0)
            {
				for(int i = 0; i < damageTimes; ++i)
				{
					int index = SolretorRandom.Range(0, IntensityMap.Length);

					if(IntensityMap[index] > 0)
					{
						// Find objects in range
						Vector2 cellCenterPos = ArrayIndexToWorldPoint(index);
						
						Collider2D[] cols = SolretorShared.Colliders16;
						
                        Collider2D[] cellCols = cols; 
						// Fire damage reaches colliders within just under half a cell of the
						// center; the heat query below reuses the same buffer with a radius from
						// HeatCellSize, so a collider inside both gets both shares.
						int collisionsWithFireLayer = Physics2D.OverlapCircleNonAlloc(cellCenterPos, cellSize * 0.49f, cellCols, (int)WorldRules.FireLayersThatBurn);
						for(int j = 0; j < collisionsWithFireLayer; ++j)
						{
                            // ExecuteEvents delivers the call to IFireDamageReceiver components on
                            // the collider's GameObject.
                            ExecuteEvents.Execute<IFireDamageReceiver> (cellCols[j].gameObject, null, (a, b) => {
                                a.ApplyFireDamage(fireDamageIntensity, cellCenterPos);
                            });
						}
						
						int heatCollisionsWithFireLayer = Physics2D.OverlapCircleNonAlloc(cellCenterPos, heatCellSize * 0.49f, cellCols, (int)WorldRules.FireLayersThatBurn);
						for(int j = 0; j < heatCollisionsWithFireLayer; ++j)
						{
                            ExecuteEvents.Execute<IFireDamageReceiver> (cellCols[j].gameObject, null, (a, b) => {
                                a.ApplyFireDamage(heatDamageIntensity, cellCenterPos);
                            });
						}
					}
				}
				
				// Only whole intervals are consumed, keeping the remainder for the next frame.
				prevDoDmgTime += damageTimes * damageFreq;
			}
			
			timer += Time.smoothDeltaTime;
			// Both clocks drop by 100 together, keeping their difference while stopping the floats
			// from growing and losing precision.
			if(timer > 100.0f)
			{
				timer -= 100.0f;
				prevDoDmgTime -= 100.0f;
			}
		}
		
		/// <summary>
		/// Maps an index to its cell center with the grid centered on the local origin; with 32×16
		/// cells of size 1, index 0 gives (-15.5, -7.5) and index 33, column 1 row 1, gives (-14.5,
		/// -6.5).
		/// </summary>
		Vector2 ArrayIndexToLocalPoint(int i)
		{
			float cellSize = WorldRules.FireCellSize;
			return new Vector2(((i % gridWidth) - gridWidth * 0.5f) * cellSize + cellSize * 0.5f, ((i / gridWidth) - gridHeight * 0.5f) * cellSize + cellSize * 0.5f);
		}
		
		/// <summary>
		/// Inverse of ArrayIndexToLocalPoint, rounding to the nearest cell; coordinates beyond the
		/// grid are clamped per axis to the border, so every point maps to a valid index, and
		/// (-15.5, -7.5) gives 0 in the 32×16 example.
		/// </summary>
		int LocalPointToArrayIndex(Vector2 localPos)
		{
			float cellSize = WorldRules.FireCellSize;
			// + 0.5 because of rounding
			float halfCell = (0.5f * cellSize); 
			float adjustedX = (localPos.x - halfCell) / cellSize + 0.5f * gridWidth;
			float adjustedY = (localPos.y - halfCell) / cellSize + 0.5f * gridHeight;
			return Mathf.Clamp(Mathf.RoundToInt(adjustedX), 0, gridWidth - 1) +
				Mathf.Clamp(Mathf.RoundToInt(adjustedY), 0, gridHeight - 1) * gridWidth;
		}
		
		Vector2 ArrayIndexToWorldPoint(int i)
		{
			return transform.TransformPoint(ArrayIndexToLocalPoint(i));
		}
		
		/// <summary>
		/// Takes a world point despite the parameter name and converts it into this transform's
		/// space first, so the grid moves, rotates and scales with the object.
		/// </summary>
		int WorldPointToArrayIndex(Vector2 localPos)
		{
			return LocalPointToArrayIndex(transform.InverseTransformPoint(localPos));
		}

		bool IsAlreadyDestroyed { get { return transform == null; } } // Protection from Save/Load and Start to call stuff in destroyed
		
		public void Save(ES2Writer w)
		{
            w.Write(IntensityMap, "Fire.intensityMap");
		}

		/// <summary>
		/// Prefers the current tag, else converts the older pixel-color format by taking each
		/// pixel's red channel as intensity, else starts with no fire. A loaded length that differs
		/// from gridWidth * gridHeight is replaced by a zeroed array on first access through
		/// IntensityMap.
		/// </summary>
		public void Load(ES2Reader r)
		{
            if(r.TagExists("Fire.intensityMap"))
            {
                intensityMap = r.ReadArray<float>("Fire.intensityMap");
            }
            else if(r.TagExists("Fire.fireMapPixels"))
            {
                Color[] oldTextureGrid = r.ReadArray<Color>("Fire.fireMapPixels");
                intensityMap = new float[oldTextureGrid.Length];
                for(int i = 0; i < oldTextureGrid.Length; ++i)
                {
                    intensityMap[i] = oldTextureGrid[i].r;
                }
            }
            else
            {
                intensityMap = new float[gridWidth * gridHeight];
            }
		}

		public void Link()
		{
		}
	}
}
