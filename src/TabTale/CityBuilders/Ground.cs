/*
 * Builds and manages a cylindrical ground made of stacked vertex rings, with a grid of tile views
 * laid on it. On Awake the component registers itself as the static instance and builds the rings
 * one by one: vertices, triangles and colors, plus a TileView for each chord-sized cell. The
 * finished arrays go to a SuperMesh. The static size accessors read through that instance, so they
 * work only while it exists. After that, lowering animations rewrite tile corner vertices each
 * frame, and lock state and for-sale signs follow the configured unlock share and purchases.
 * Neighbour queries walk the ring and tile grids, wrapping around the circumference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using strange.extensions.signal.impl;

using TabTale.Geometry;

namespace TabTale.CityBuilders
{
    public class Ground : GameView
    {

        /// <summary>
        /// Derives the ring geometry from radius, ring count, segments per ring and buffer length.
        /// Segments alternate between chords and buffers, both around and along the cylinder. The
        /// constructor solves the chord angle so that ceil(radialCount/2) chords plus
        /// floor(radialCount/2) buffers close exactly 2π. Example with (5, 15, 148, 0): buffer
        /// angle 0, chord angle 2π/74 ≈ 0.0849 rad, chord length 2·5·sin(0.04245) ≈ 0.424.
        /// </summary>
        [Serializable]
        public class SizingInfo
        {

            private float _radius;
            private int _longitudinalCount;
            private int _radialCount;

            private float _bufferLength;

            private float _chordLength;
            private float _chordAngle;

            private float _bufferAngle;

            public SizingInfo(float radius, int longitudinalCount, int radialCount, float bufferLength)
            {
                _radius = radius;
                _longitudinalCount = longitudinalCount;
                _radialCount = radialCount;
                _bufferLength = bufferLength;
                // Central angle that subtends a straight chord of bufferLength on this radius;
                // bufferLength must not exceed 2·radius, or Asin returns NaN.
                _bufferAngle = 2f * Mathf.Asin(bufferLength / (2f * radius));
                _chordAngle = (2f * Mathf.PI - _bufferAngle * Mathf.Floor((float)_radialCount / 2f)) / Mathf.Ceil((float)_radialCount / 2f);
                _chordLength = 2f * _radius * Mathf.Sin(_chordAngle / 2f);
            }

            public float Radius { get { return _radius; } }

            public int LongitudinalCount { get { return _longitudinalCount; } }
            public int RadialCount { get { return _radialCount; } }

            public int NumColumns { get { return _radialCount / 2; } }
            public int NumRows { get { return _longitudinalCount / 2; } }

            public float BufferLength { get { return _bufferLength; } }
            /// <summary>
            /// Total extent along Z: one chord per odd ring step and one buffer per even step. With
            /// 15 rings that is 8 chords plus 7 buffers, which matches the z of the last ring
            /// BuildMesh places.
            /// </summary>
            public float Length { get { return Mathf.Ceil(_longitudinalCount / 2f) * _chordLength + _longitudinalCount / 2 * _bufferLength; } }

            public float ChordLength { get { return _chordLength; } }
            public float ChordAngle { get { return _chordAngle; } }

            public float BufferAngle { get { return _bufferAngle; } }
        }

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the static accessors below read the sizing
        /// through it.
        /// </summary>
        protected static Ground s_instance;
        public Material superMeshMaterial;
        private SuperMesh _groundMesh;

        [SerializeField]
        protected GameObject tilePrefab;

        [SerializeField]
        bool ignoreTiles;

        private GameObject _groundTiles;      

        [InjectAttribute]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

        [InjectAttribute]
        public IBillingService billingService { get; set; }

        [InjectAttribute]
        public ItemConfigModel itemConfigModel { get; set; }

        [InjectAttribute]
        public IAPConfigModel iapConfigModel { get; set; }

        [InjectAttribute]
        public IAPPurchaseDoneSignal iapPurchaseDoneSignal { get; set; }

        private const string undergroundPrefabPath = "Prefabs/Shared/Underground";
        private const string forSaleSignCenterPrefabPath = "Prefabs/Shared/ForSaleCenter";
        private const string forSaleSignLeftPrefabPath = "Prefabs/Shared/ForSaleLeft";
        private const string forSaleSignRightPrefabPath = "Prefabs/Shared/ForSaleRight";

        private SizingInfo _sizing = new SizingInfo(5f, 15, 148, 0f);
        /// <summary>
        /// Reference sizing that Scale compares _sizing against; both are equal here, so Scale
        /// evaluates to (1, 1, 1).
        /// </summary>
        private static SizingInfo s_sizingReference = new SizingInfo(5f, 15, 148, 0f);

        /// <summary>
        /// Radius of every vertex built so far, in build order (ring by ring, RadialCount + 1 per
        /// ring); BuildRing finds neighbours by counting back from the end of this list.
        /// </summary>
        private List<float> radiusOffsetList = new List<float>();

        /// <summary>
        /// Tile rows, one per odd vertex ring, each holding its tiles in column order; the indexer
        /// and the neighbour queries read it as [row][col].
        /// </summary>
        [HideInInspector]
        public List<List<TileView>> tileRingList = new List<List<TileView>>();

        /// <summary>
        /// Tiles exist only on odd rings and odd columns, so these counts round up: 15 rings give 8
        /// rows, and 148 radial segments give 74 columns.
        /// </summary>
        public static int tileRowCount { get { return Mathf.CeilToInt(LongitudinalCount / 2f); } }
        public static int tileColCount { get { return Mathf.CeilToInt(RadialCount / 2f); } }

        public float ChordLength { get { return Sizing.ChordLength; } }

        private const float lowerHeight = -0.5f;

        public const float lowerAnimDuration = 1.5f;

        private const float bounceHeight = 0.05f;

        public const float bounceAnimDuration = 0.40f;

        /// <summary>
        /// Start time of each tile's lowering animation; Update drives every entry and removes it
        /// once it has finished.
        /// </summary>
        private Dictionary<TileView, float> tileLowerDict = new Dictionary<TileView, float>();

        /// <summary>
        /// Underground object shown under each lowering tile; its keys are added and removed
        /// together with tileLowerDict.
        /// </summary>
        private Dictionary<TileView, GameObject> tileUndergroundDict = new Dictionary<TileView, GameObject>();

        public TileView this[int row, int col] { get { return tileRingList[row][col]; } }

        private const float maxOffset = 0f;

        private const int centerColIdx = 18;
        public const int visibleTileColumnCount = 13;

        /// <summary>
        /// Current checkerboard colors; BuildRing uses them for the first coloring and
        /// SetTileColors overwrites them.
        /// </summary>
        private Color32 lightTileColor = new Color32(160, 225, 130, 255);
        private Color32 darkTileColor = new Color32(135, 200, 115, 255);      

        private List<GameObject> forSaleSignList = new List<GameObject>();

        public Vector3 GetRandomPosition()
        {
            float randAngle = UnityEngine.Random.Range(0f, 360f);
            return GetRandomPosition(randAngle);
        }

        /// <summary>
        /// Picks a point on the cylinder surface: the angle in degrees sets x = Radius·sin and y =
        /// Radius·cos, and z is uniform over [0, Length]. Example: angle 90 gives (Radius, about 0,
        /// z).
        /// </summary>
        public Vector3 GetRandomPosition(float angle)
        {
            float randLongDist = UnityEngine.Random.Range(0f, Sizing.Length);
            float y = Sizing.Radius * Mathf.Sin(angle * Mathf.Deg2Rad);
            float z = Sizing.Radius * Mathf.Cos(angle * Mathf.Deg2Rad);
            return new Vector3(y, z, randLongDist);
        }

        private Cylinder GetCylinder()
        {
            // The axis runs along +Z through the middle of the ground's length, which matches the
            // span BuildMesh places rings on (z from 0 to Length).
            Line lineZ = new Line
            {
                origin = new Vector3(0f, 0f, _sizing.Length / 2f),
                direction = Vector3.forward,
            };
            Cylinder cylinderZ = new Cylinder
            {
                Axis = lineZ,
                Radius = _sizing.Radius,
                Length = _sizing.Length
            };
            return cylinderZ;
        }

        /// <summary>
        /// A new Cylinder is built on each access.
        /// </summary>
        public Cylinder Cylinder { get { return GetCylinder(); } }

        public static int LongitudinalCount { get { return s_instance.Sizing.LongitudinalCount; } }
        public static int RadialCount { get { return s_instance.Sizing.RadialCount; } }
        public static float ChordAngle { get { return s_instance.Sizing.ChordAngle; } }

        public Ray Axis { get { return new Ray(Vector3.zero, Vector3.forward); } }
        public float Radius { get { return _sizing.Radius; } }

        public Vector3 Scale
        {
            get
            {
                // Inverse per-axis scale relative to the reference sizing. The radial and
                // longitudinal ratios are each divided by the radius ratio, and y uses their
                // average. Example: doubling RadialCount to 296 with the rest unchanged gives
                // ratios 2 and 1, average 1.5, so (0.5, about 0.667, 1).
                float scaleX = (float)Sizing.LongitudinalCount / (float)s_sizingReference.LongitudinalCount;
                float scaleY = (float)Sizing.RadialCount / (float)s_sizingReference.RadialCount;
                float scaleZ = Sizing.Radius / s_sizingReference.Radius;

                float overallXY = scaleY / scaleZ;
                float overallXZ = scaleX / scaleZ;
                float overall = (overallXY + overallXZ) / 2f;

                return new Vector3(1f / overallXY, 1f / overall, 1f / overallXZ);
            }
        }

        public SizingInfo Sizing { get { return _sizing; } }

        public static Ground Instance { get { return s_instance; } }

        public bool PositionTile(TileView tile)
        {
            // This overload reads original vertices from the built mesh; while BuildMesh is
            // running, the overload that takes a vertex list is used instead.
            if (_groundMesh == null)
            {
                CoreLogger.LogError("attempt to position a tile before ground mesh was created, without specifying a tile list");
                return false;
            }

            // Places the tile at the point Center() gives for its four corner vertices, then turns
            // it to face away from the axis.
            Vector3 position = tile.fourIndices.Select(i => GetOriginalVertexForIndex(i)).Center();
            tile.transform.position = position;
            tile.transform.localEulerAngles = GetEulerForPosition(position.x, position.y);
            return true;
        }

        public bool PositionTile(TileView tile, IList<Vector3> vertices)
        {
            Vector3 position = tile.fourIndices.Select(i => vertices[i]).Center();
            tile.transform.position = position;
            tile.transform.localEulerAngles = GetEulerForPosition(position.x, position.y);
            return true;
        }

        public virtual Vector3 GetEulerForPosition(float x, float y)
        {
            // Rotation about Z that points the local up axis away from the cylinder axis: at (0,
            // 5) atan2 gives π/2, so the angle is 0; at (5, 0) the angle is −90 degrees.
            return new Vector3(0f, 0f, Mathf.Rad2Deg * (Mathf.Atan2(y, x) - Mathf.PI / 2f));
        }

        public SuperMesh GroundMesh { get { return _groundMesh; } }

        protected void GenerateMesh(IList<Vector3> vertices, IList<Color32> colors, IList<int> triangles)
        {
            _groundMesh = SuperMesh.Create("GroundSuperMesh", gameObject.layer, superMeshMaterial, vertices.ToArray(), colors.ToArray(), triangles.ToArray());
            // On a null result, _groundMesh stays null and parenting is skipped;
            // PositionTile(TileView) then logs an error and returns false.
            if(_groundMesh == null)
            {
                return;
            }
            _groundMesh.transform.SetParent(transform, false);
            _groundMesh.gameObject.layer = gameObject.layer;
        }

        protected override void Awake()
        {
            base.Awake();

            // Must be set before BuildMesh, because BuildRing reads RadialCount and ChordAngle
            // through the static instance.
            s_instance = this;
            
            // Parent for every TileView created while building.
            _groundTiles = new GameObject("GroundTiles");
            _groundTiles.transform.SetParent(transform, false);

            BuildMesh();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // From here on the static size accessors dereference a null instance.
            s_instance = null;
        }        

        private bool SetSuperMeshColors(Color32[] superMeshColors)
        {
            return _groundMesh.SetSuperMeshColors(superMeshColors);
        }

        private Color32[] SuperMeshColors { get { return _groundMesh.SuperMeshColors; } }

        private bool SetSuperMeshVertices(Vector3[] superMeshVertices)
        {
            return _groundMesh.SetSuperMeshVertices(superMeshVertices);
        }

        private Vector3[] SuperMeshVertices { get { return _groundMesh.SuperMeshVertices; } }
        private Vector3[] SuperMeshNormals { get { return _groundMesh.SuperMeshNormals; } }

        void Update()
        {
            if(tileLowerDict.Count > 0)
            {
                //rebuild vertices array
                Vector3[] vertices = SuperMeshVertices;
                Vector3[] normals = SuperMeshNormals;
                
                // Iterates over a copy of the keys because StopLoweringTile removes entries, which
                // would break enumeration of the dictionary itself.
                List<TileView> tileList = new List<TileView>(tileLowerDict.Keys);
                foreach(TileView tv in tileList)
                {
                    float startTime = tileLowerDict[tv];
                    float dt = Time.time - startTime;

                    // The whole animation lasts 1.5 + 0.4 = 1.9 s. It dips to −0.5 at 0.75 s and
                    // is back at 0 by 1.5 s, then bounces up to 0.05 at 1.7 s and returns to 0 at
                    // 1.9 s.
                    if(dt < lowerAnimDuration + bounceAnimDuration)
                    {                    
                        float h = lowerHeight * Mathf.Sin(Mathf.PI * dt / lowerAnimDuration);

                        if(dt > lowerAnimDuration)
                        {
                            h = bounceHeight * Mathf.Sin(Mathf.PI * (dt - lowerAnimDuration) / bounceAnimDuration);
                        }

                        // Buildings on the tile follow the same offset, while the four corner
                        // vertices move by h along their normals.
                        tv.buildingRootTransform.localPosition = new Vector3(0f, h, 0f);
                        for(int i = 0; i < 4; ++i)
                        {
                            vertices[tv.fourIndices[i]] = GetCurrentVertexForIndex(tv.fourIndices[i]) + h * normals[tv.fourIndices[i]];
                        }
                    }
                    else
                    {
                        // When the time is up, the building and corners return to their unoffset
                        // positions and the tile leaves the animation.
                        tv.buildingRootTransform.localPosition = Vector3.zero;
                        
                        for(int i = 0; i < 4; ++i)
                        {
                            vertices[tv.fourIndices[i]] = GetCurrentVertexForIndex(tv.fourIndices[i]);
                        }
                        
                        StopLoweringTile(tv);
                    }
                }

                // One write covers all the tiles changed this frame.
                SetSuperMeshVertices(vertices);
            }
        }

        protected override void OnRegister()
        {
            base.OnRegister();
            
            // The listener is added on register and removed on unregister, so purchases are
            // handled only while the view is registered.
            iapPurchaseDoneSignal.AddListener(HandleOnPurchasedEvent);
        }

        protected override void OnUnRegister()
        {
            base.OnUnRegister();

            iapPurchaseDoneSignal.RemoveListener(HandleOnPurchasedEvent);
        }

        /// <summary>
        /// Ignores the result itself and checks the billing service again. When land or the full
        /// version is owned, recoloring sees every tile as unlocked, because IsLockedTile returns
        /// before it adds signs. Every existing for-sale sign is then destroyed.
        /// </summary>
        void HandleOnPurchasedEvent(PurchaseIAPResult result)
        {
            string landIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Land").iapConfigId);
            string fullVersionIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);
            if (billingService.IsPurchased(landIap) || billingService.IsPurchased(fullVersionIap))
            {
                SetTileColors(lightTileColor, darkTileColor);
                while (forSaleSignList.Count > 0)
                {
                    GameObject sign = forSaleSignList[0];
                    forSaleSignList.RemoveAt(0);
                    Destroy(sign);
                }
            }
        }

        private int AbsoluteMod(int x, int m)
        {
            // Remainder in [0, m), even for negative x, unlike C#'s %: AbsoluteMod(−1, 74) = 73. m
            // must not be 0.
            return ((x % m) + m) % m;
        }

        public void GetUnlockedColumnIndices(out int startColumnIndex, out int endColumnIndex, float percentage = 1)
        {
            // Column span of unlocked land, centred on column 18. Example with 74 columns, the
            // default 0.7 and percentage 1: ceil(51.8) = 52 columns, start 18 − 26 = −8, end 43.
            // The start can be negative, and callers wrap it with AbsoluteMod.
            int numUnlockedCols = Mathf.CeilToInt(tileColCount * generalParameterConfigModel.GetFloat("UnlockedLandPercentage", 0.7f));
            numUnlockedCols = Mathf.CeilToInt((float)numUnlockedCols * percentage);
            startColumnIndex = centerColIdx - numUnlockedCols / 2;
            endColumnIndex = startColumnIndex + numUnlockedCols - 1;
        }

        public bool IsLockedTile(int rowIdx, int colIdx, bool shouldAddSignsWhereAppropriate = false)
        {         
            // The tile counts as unlocked right away if the TopTownsPopup flag is set or if land
            // or the full version is owned.
            if(TopTownsPopup.topTownClicked == true)
            {
                return false;
            }

            string landIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Land").iapConfigId);
            string fullVersionIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);
            if (billingService.IsPurchased(landIap) || billingService.IsPurchased(fullVersionIap))
            {
                return false;
            }

            int numUnlocked = Mathf.CeilToInt(tileColCount * generalParameterConfigModel.GetFloat("UnlockedLandPercentage", 0.7f));
            int startColIdx;
            int endColIdx;
            GetUnlockedColumnIndices(out startColIdx, out endColIdx, 1f);

            if(shouldAddSignsWhereAppropriate && rowIdx == 4)
            {
                int numSigns = 3;
                // Number of extra centre signs placed back from the left edge. With 74 columns and
                // 52 unlocked: round((74 − 52 − 3 − 1) / 3) = 6.
                int maxGapSize = Mathf.RoundToInt((float)(tileColCount - numUnlocked - numSigns - 1) / (float)numSigns);

                // mod 1 because we are really looking for the column before the left-most column available
                // Example: left-most column idx = 10, we need to add a sign at idx = 9

                GameObject forSaleSignObj = null;
                // With start −8 and end 43, the left sign goes on column 65 and the right sign on
                // column 44, the locked columns next to the unlocked span.
                if(colIdx == AbsoluteMod(startColIdx - 1, tileColCount))
                {
                    forSaleSignObj = Instantiate(Resources.Load<GameObject>(forSaleSignLeftPrefabPath));
                }
                else if(colIdx == AbsoluteMod(endColIdx + 1, tileColCount))
                {
                    forSaleSignObj = Instantiate(Resources.Load<GameObject>(forSaleSignRightPrefabPath));
                }
                else
                {
                    // Centre signs go on every third column back from the left sign: 62, 59, 56,
                    // 53, 50 and 47 in the example.
                    for(int i = 1; i <= maxGapSize; ++i)
                    {
                        if (colIdx == AbsoluteMod(startColIdx - 1 - numSigns * i, tileColCount))
                        {
                            forSaleSignObj = Instantiate(Resources.Load<GameObject>(forSaleSignCenterPrefabPath));
                            break;
                        }
                    }                    
                }

                if(forSaleSignObj != null)
                {
                    // A sign is attached only to a tile with nothing under its building root. This
                    // also stops repeat calls for the same tile from stacking signs, and a sign
                    // that cannot be placed is destroyed.
                    if (tileRingList[rowIdx][colIdx].buildingRootTransform.childCount == 0)
                    {
                        forSaleSignObj.transform.SetParent(tileRingList[rowIdx][colIdx].buildingRootTransform, false);
                        forSaleSignList.Add(forSaleSignObj);
                    }
                    else
                    {
                        Destroy(forSaleSignObj);
                    }
                }
            }

            // A tile is locked when its column's wrapped distance from the start reaches the
            // unlocked count. With start −8 and 52 unlocked, column 43 gives 51 (unlocked), 44
            // gives 52 (locked) and 66 gives 0 (unlocked), so columns 44 to 65 are locked.
            return (AbsoluteMod(colIdx - startColIdx, tileColCount) >= numUnlocked);
        }

        public void LowerTile(TileView tv)
        {
            // Calling this again on a tile that is already lowering restarts its timer without
            // adding a second underground object.
            if(tileLowerDict.ContainsKey(tv))
            {
                tileLowerDict[tv] = Time.time;
            }
            else
            {
                StartLoweringTile(tv);
            }
        }

        private void StartLoweringTile(TileView tv)
        {
            //add underground object
            GameObject undergroundObj = Instantiate(Resources.Load(undergroundPrefabPath)) as GameObject;
            // The underground object is sized by the chord length and parented to the tile with
            // its local placement kept.
            undergroundObj.transform.localScale *= Sizing.ChordLength;
            undergroundObj.transform.SetParent(tv.transform, false);
            tileUndergroundDict.Add(tv, undergroundObj);

            //tile tween data
            tileLowerDict.Add(tv, Time.time);
        }

        private void StopLoweringTile(TileView tv)
        {
            tileLowerDict.Remove(tv);
            Destroy(tileUndergroundDict[tv]);
            tileUndergroundDict.Remove(tv);
        }
        
        public void ResetVertexForIndex(int idx, bool forceRefresh = false)
        {
            // Puts a vertex back at its original position; forceRefresh is passed on to
            // SuperMesh.SetVertex.
            SetCurrentVertexForIndex(idx, GetOriginalVertexForIndex(idx), forceRefresh);
        }

        public void SetCurrentVertexForIndex(int idx, Vector3 v, bool forceRefresh = false)
        {
            _groundMesh.SetVertex(idx, v, forceRefresh);
        }

        public Vector3 GetCurrentVertexForIndex(int idx)
        {
            return _groundMesh.GetVertex(idx);
        }

        public Vector3 GetOriginalVertexForIndex(int idx)
        {
            return _groundMesh.GetOriginalVertex(idx);
        }

        public void GetAdjacentVertexIndices(out List<int> adjacentIdxList, out List<GroundDirection> dirList, int centerIdx, bool excludeEdges, int excludedPreviousIdx = -1)
        {
            // Fills two index-aligned lists with the neighbouring vertices two steps away in each
            // direction, since each tile spans two vertex columns and two vertex rings.
            adjacentIdxList = new List<int>();
            dirList = new List<GroundDirection>();

            // Each ring holds RadialCount + 1 vertices, 149 by default.
            int numCols = RadialCount + 1;
            int newIdx = -1;

            // LEFT is +2 within the ring, and the last two columns wrap back by one ring width:
            // column 147 gives column 0 and column 148 gives column 1 of the same ring.
            if((centerIdx % numCols) == (numCols - 1) || (centerIdx % numCols) == (numCols - 2))
            {
                newIdx = centerIdx + 2 - numCols;
            }            
            else
            {
                newIdx = centerIdx + 2;
            }
            adjacentIdxList.Add(newIdx);
            dirList.Add(GroundDirection.LEFT);

            // RIGHT is −2, with columns 0 and 1 wrapping forward to 147 and 148.
            if((centerIdx % numCols) == 0 || (centerIdx % numCols) == 1)
            {
                newIdx = centerIdx - 2 + numCols;
            }
            else
            {
                newIdx = centerIdx - 2;
            }
            
            adjacentIdxList.Add(newIdx);
            dirList.Add(GroundDirection.RIGHT);

            // UP and DOWN move two rings. They are dropped past the ends of the mesh, and with
            // excludeEdges also when they would land in the last or first ring.
            newIdx = centerIdx + (2 * numCols);
            if (newIdx < _groundMesh.NumVertices - (excludeEdges ? numCols : 0))
            {
                adjacentIdxList.Add(newIdx);
                dirList.Add(GroundDirection.UP);
            }

            newIdx = centerIdx - (2 * numCols);
            if (newIdx >= (excludeEdges ? numCols : 0))
            {
                adjacentIdxList.Add(newIdx);
                dirList.Add(GroundDirection.DOWN);
            }

            // Removes the excluded index from both lists at the same position, so the lists stay
            // aligned.
            if(excludedPreviousIdx != -1 && adjacentIdxList.Contains(excludedPreviousIdx))
            {
                int removedIdx = adjacentIdxList.IndexOf(excludedPreviousIdx);
                adjacentIdxList.RemoveAt(removedIdx);
                dirList.RemoveAt(removedIdx);
            }
        }

        public void GetAdjacentTiles(out List<TileView> adjacentTileList, out List<GroundDirection> dirList, TileView centerTile, TileView excludedPreviousTile = null)
        {
            adjacentTileList = new List<TileView>();
            dirList = new List<GroundDirection>();

            List<GroundDirection> groundDirList = new List<GroundDirection>
            {
                GroundDirection.LEFT,
                GroundDirection.RIGHT,
                GroundDirection.UP,
                GroundDirection.DOWN
            };
            // LEFT and RIGHT always yield a tile because columns wrap; UP and DOWN are missing on
            // the top and bottom rows.
            foreach (GroundDirection dir in groundDirList)
            {
                TileView tv = GetAdjacentTileFromDirection(dir, centerTile);
                if(tv != null)
                {
                    adjacentTileList.Add(tv);
                    dirList.Add(dir);
                }                
            }

            if (excludedPreviousTile != null && adjacentTileList.Contains(excludedPreviousTile))
            {
                int removedIdx = adjacentTileList.IndexOf(excludedPreviousTile);
                adjacentTileList.RemoveAt(removedIdx);
                dirList.RemoveAt(removedIdx);
            }
        }

        public TileView GetAdjacentTileFromDirection(GroundDirection dir, TileView centerTile)
        {
            int rowIdx, colIdx;
            TileView tv = null;

            switch (dir)
            {
                case GroundDirection.LEFT:
                    rowIdx = centerTile.rowIndex;
                    // LEFT is the next column and RIGHT the previous one, wrapped: with 74
                    // columns, RIGHT of column 0 is 73 and LEFT of column 73 is 0.
                    colIdx = ((centerTile.colIndex + 1) % tileColCount + tileColCount) % tileColCount;
                    tv = tileRingList[rowIdx][colIdx];
                    break;
                case GroundDirection.RIGHT:
                    rowIdx = centerTile.rowIndex;
                    colIdx = ((centerTile.colIndex - 1) % tileColCount + tileColCount) % tileColCount;
                    tv = tileRingList[rowIdx][colIdx];
                    break;
                case GroundDirection.UP:
                    rowIdx = centerTile.rowIndex + 1;
                    colIdx = centerTile.colIndex;
                    if (rowIdx < tileRowCount)
                    {
                        tv = tileRingList[rowIdx][colIdx];
                    }
                    break;
                case GroundDirection.DOWN:
                    rowIdx = centerTile.rowIndex - 1;
                    colIdx = centerTile.colIndex;
                    if (rowIdx >= 0)
                    {
                        tv = tileRingList[rowIdx][colIdx];
                    }
                    break;
                default:
                    break;
            }

            return tv;
        }

        public void SetTileColors(Color32 light, Color32 dark)
        {
            // Recolors every vertex in a checkerboard of tile-sized cells and darkens locked tiles
            // half-way to black; through IsLockedTile it can also add for-sale signs.
            IList<Color32> colorList = new List<Color32>();
            lightTileColor = light;
            darkTileColor = dark;

            Color32 lockedLightTileColor = Color32.Lerp(light, Color.black, 0.5f);
            Color32 lockedDarkTileColor = Color32.Lerp(dark, Color.black, 0.5f);

            for (int j = 0; j <= LongitudinalCount; ++j)
            {
                for (int i = 0; i <= RadialCount; ++i)
                {
                    // ^ binds more loosely than <, so this XORs two tests: vertex columns 4m and
                    // 4m+1 against 4m+2 and 4m+3, and the same for rings, so tile columns and rows
                    // alternate colors. Vertex i maps to tile column i/2. The seam column i = 148
                    // gives 74, which AbsoluteMod in the lock test wraps to the same result as
                    // column 0.
                    if (i % 4 < 2 ^ j % 4 < 2)
                    {
                        colorList.Add(IsLockedTile(j / 2, i / 2, true) ? lockedLightTileColor : lightTileColor);
                    }
                    else
                    {
                        colorList.Add(IsLockedTile(j / 2, i / 2, true) ? lockedDarkTileColor : darkTileColor);
                    }
                }
            }

            SetSuperMeshColors(colorList.ToArray());
        }

        protected virtual void BuildMesh()
        {
            IList<Vector3> verts = new List<Vector3>();
            IList<Color32> cols = new List<Color32>();
            IList<int> tris = new List<int>();

            // Rings alternate between buffer and chord spacing along Z, starting at 0: ring 1 sits
            // one chord out, ring 2 one buffer further, and so on. With a zero buffer, rings 1 and
            // 2 share the same z.
            float longDist = -Sizing.BufferLength;
            for (int j = 0; j <= LongitudinalCount; ++j)
            {
                longDist += j % 2 == 0 ? Sizing.BufferLength : Sizing.ChordLength;
                Vector3 center = longDist * Vector3.forward;
                BuildRing(center, j, verts, cols, tris);
            }

            GenerateMesh(verts, cols, tris);
        }

        private void BuildRing(Vector3 center, int ringIdx, IList<Vector3> vertices, IList<Color32> colors, IList<int> triangles)
        {
            // Each odd ring starts a new tile row, since tiles sit between an odd ring and the
            // ring before it.
            if (ringIdx % 2 == 1)
            {
                tileRingList.Add(new List<TileView>());
            }

            float angle = -Sizing.BufferAngle;
            for (int i = 0; i <= RadialCount; ++i)
            {
                // Angles follow the same buffer/chord alternation as the rings. Starting at
                // −BufferAngle puts vertex 0 at angle 0, and the last vertex reaches 2π, on top of
                // vertex 0.
                angle += (i % 2 == 0 ? Sizing.BufferAngle : ChordAngle);

                float rad;
                // Radii are taken from neighbours so shared tile edges match. Ring 0 uses Radius,
                // odd columns copy the previous vertex, even columns on odd rings copy the vertex
                // one ring back, and the remaining vertices average both.
                if (ringIdx == 0)
                {
                    rad = Sizing.Radius;
                }
                else if (i % 2 == 1)
                {
                    //take from neighbor left
                    rad = radiusOffsetList[radiusOffsetList.Count - 1];
                }
                else if (ringIdx % 2 == 1)
                {
                    //take from neighbor above
                    rad = radiusOffsetList[radiusOffsetList.Count - 1 - RadialCount];
                }
                else if (i == RadialCount)
                {
                    //edge case - take from neighbor up and one over
                    rad = radiusOffsetList[radiusOffsetList.Count - RadialCount];
                }
                else
                {
                    float randOff = UnityEngine.Random.Range(0f, 0f);
                    rad = 0.5f * (radiusOffsetList[radiusOffsetList.Count - 1] + radiusOffsetList[radiusOffsetList.Count - 1 - RadialCount] + randOff);
                }

                radiusOffsetList.Add(rad);

                Vector3 dir = Vector3.zero;
                dir.x = Mathf.Cos(angle);
                dir.y = Mathf.Sin(angle);
                
                vertices.Add(center + rad * dir);

                if (i % 4 < 2 ^ ringIdx % 4 < 2)
                {
                    colors.Add(lightTileColor);
                }
                else
                {
                    colors.Add(darkTileColor);
                }

                // On every ring after the first, each vertex after the first closes a quad with
                // the previous vertex and the two vertices at the same columns one ring back (w =
                // RadialCount + 1). The quad is split into two triangles.
                if (i > 0 && ringIdx > 0)
                {
                    int c = vertices.Count - 1;
                    int w = RadialCount + 1;
                    triangles.Add(c);
                    triangles.Add(c - 1);
                    triangles.Add(c - w);
                    triangles.Add(c - 1);
                    triangles.Add(c - w - 1);
                    triangles.Add(c - w);

                    // An odd ring and an odd column mark a chord-by-chord cell; its four corners
                    // are c, c − 1, c − w and c − w − 1.
                    if(ringIdx % 2 == 1 && i % 2 == 1)
                    {
                        if(!ignoreTiles)
                        {
                            GameObject tile = Instantiate(tilePrefab);
                            tile.transform.SetParent(_groundTiles.transform, false);
                            TileView tv = tile.GetComponent<TileView>();
                            // The row is the newest row list, and the column is the count of tiles
                            // already in that row.
                            int rowIndex = tileRingList.Count - 1;
                            int colIndex = tileRingList[tileRingList.Count - 1].Count;
                            tv.Initialize(rowIndex, colIndex, c, c - 1, c - w, c - w - 1);
                            tileRingList[tileRingList.Count - 1].Add(tv);
                            // Positions the tile from the vertex list being built, because the
                            // mesh does not exist yet.
                            PositionTile(tv, vertices);
                        }                        
                    }
                }
            }
        }

        public void OptimizeMesh()
        {
            if(_groundMesh != null)
            {
                _groundMesh.OptimizeMesh();
            }
        }
    }
}
