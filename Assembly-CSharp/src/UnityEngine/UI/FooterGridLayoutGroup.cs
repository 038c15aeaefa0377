namespace UnityEngine.UI
{
	/// <summary>
	/// Grid layout group.
	/// </summary>
	public class FooterGridLayoutGroup : LayoutGroup
	{
		/// <summary>
		/// The corner.
		/// </summary>
		public enum Corner
		{
			/// <summary>
			/// The upper left.
			/// </summary>
			UpperLeft = 0,
			/// <summary>
			/// The upper right.
			/// </summary>
			UpperRight = 1,
			/// <summary>
			/// The lower left.
			/// </summary>
			LowerLeft = 2,
			/// <summary>
			/// The lower right.
			/// </summary>
			LowerRight = 3,
		}
		
		/// <summary>
		/// The axis.
		/// </summary>
		public enum Axis
		{
			/// <summary>
			/// The horizontal.
			/// </summary>
			Horizontal = 0,
			/// <summary>
			/// The vertical.
			/// </summary>
			Vertical = 1,
		}
		
		/// <summary>
		/// The constraint.
		/// </summary>
		public enum Constraint
		{
			/// <summary>
			/// The flexible.
			/// </summary>
			Flexible = 0,
			/// <summary>
			/// The fixed column count.
			/// </summary>
			FixedColumnCount = 1,
			/// <summary>
			/// The fixed row count.
			/// </summary>
			FixedRowCount = 2,
		}
		
		/// <summary>
		/// The ExecuteMode.
		/// </summary>
		public bool ExecuteOnEnable = true;
		
		/// <summary>
		/// When set, children are wrapped endlessly along the scroll axis.
		/// </summary>
		public bool Loop;
		
		/// <summary>
		/// When set, every child is placed in a single row or column along startAxis, whatever the
		/// constraint.
		/// </summary>
		public bool Line;

		[SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
		/// <summary>
		/// Gets or sets the start corner.
		/// </summary>
		/// <value>The start corner.</value>
		public Corner startCorner { get { return m_StartCorner; } set { SetProperty(ref m_StartCorner, value); } }
		
		[SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
		
		/// <summary>
		/// Gets or sets the start axis.
		/// </summary>
		/// <value>The start axis.</value>
		public Axis startAxis { get { return m_StartAxis; } set { SetProperty(ref m_StartAxis, value); } }
		
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		
		/// <summary>
		/// Number of LateUpdate frames still to skip before layout runs.
		/// </summary>
		private int _justEnabled;
		
		private bool _needSetLayoutHorizontal;
		
		private bool _needSetLayoutVertical;
		
		/// <summary>
		/// Gets or sets the size of the cell.
		/// </summary>
		/// <value>The size of the cell.</value>
		public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }

		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		/// <summary>
		/// Gets or sets the spacing.
		/// </summary>
		/// <value>The spacing.</value>
		public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

		[SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
		/// <summary>
		/// Gets or sets the constraint.
		/// </summary>
		/// <value>The constraint.</value>
		public Constraint constraint { get { return m_Constraint; } set { SetProperty(ref m_Constraint, value); } }

		[SerializeField] protected int m_ConstraintCount = 2;
		/// <summary>
		/// Gets or sets the constraint count.
		/// </summary>
		/// <value>The constraint count.</value>
		public int constraintCount { get { return m_ConstraintCount; } set { SetProperty(ref m_ConstraintCount, value); } }
		
		private Vector2 startOffset;

		private int cellsPerMainAxis;
		
		private float childrenSize;

		private float childrenSize2;

		private bool horizontalMove = false;
		
		/// <summary>
		/// The grid.
		/// </summary>
		private Transform grid;
		
		/// <summary>
		/// The center.
		/// </summary>
		public RectTransform center { get; private set; }
		
		public bool Overlay;
		
		private Transform moveTo;
		
		private RectTransform moveToRect;
		
		/// <summary>
		/// The paused.
		/// </summary>
		private bool paused;
		
		private float __yMax = -1;
		
		/// <summary>
		/// The y max.
		/// </summary>
		private float yMax
		{
			get
			{
				// Reads the parent's top edge in world space on every access. Without overlay, the
				// local rect extent is divided by height before it is added to the world position;
				// with overlay, it is added unchanged.
				return __yMax = center.position.y + (overlay ? center.rect.yMax : center.rect.yMax / height);
			}
		}
		
		private float __yMin = -1;
		
		/// <summary>
		/// The y min.
		/// </summary>
		private float yMin
		{
			get
			{
				return __yMin = center.position.y + (overlay ? center.rect.yMin : center.rect.yMin / height);
			}
		}
		
		/// <summary>
		/// The move.
		/// </summary>
		private bool move;
		
		/// <summary>
		/// The end drag.
		/// </summary>
		private bool endDrag;
		
		/// <summary>
		/// The top.
		/// </summary>
		public bool top;
		
		/// <summary>
		/// The top.
		/// </summary>
		public bool toTop;

		/// <summary>
		/// The bottom.
		/// </summary>
		private bool bottom;

		/// <summary>
		/// The bottom.
		/// </summary>
		private bool toBottom;

		/// <summary>
		/// The elastic.
		/// </summary>
		private bool elastic;
		
		private bool overlay;
		
		/// <summary>
		/// The scroll.
		/// </summary>
		private bool scroll;
		
		/// <summary>
		/// The scroll end time.
		/// </summary>
		private float scrollEndTime;
		
		/// <summary>
		/// The drag.
		/// </summary>
		private bool drag;
		
		/// <summary>
		/// The height.
		/// </summary>
		private float __height = -1;

		protected FooterGridLayoutGroup()
		{
		}

		/// <summary>
		/// The height.
		/// </summary>
		private float height
		{
			get
			{
				// A negative value means not yet computed. It is computed once here and afterwards
				// changes only through the setter, so later screen resizes are not picked up.
				if (__height < 0) InitHeightOptions();
				return __height;
			}
			set
			{
				__height = value;
			}
		}
		
		/// <summary>
		/// Inits the height options.
		/// </summary>
		private void InitHeightOptions()
		{
			// Depends only on the screen's aspect ratio, not its resolution. For example, 1334x750
			// gives 750 / 2 / 1 = 375, and 2668x1500 gives 1500 / 2 / 2 = 375 as well.
			__height = Screen.height / 2f / (Screen.width / 1334f);
		}
		
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			grid = transform;
			center = grid.parent.GetComponent<RectTransform>();
		}
		
		/// <summary>
		/// Raises the enable event.
		/// </summary>
		private void OnEnable()
		{
			if (!ExecuteOnEnable)
			{
				// While this is positive, all four layout callbacks return without doing anything.
				// LateUpdate counts it down once per frame and, at zero, applies whichever pass
				// the calculate methods flagged.
				_justEnabled = 2;
			}
		}

		/// <summary>
		/// Raises the application pause event.
		/// </summary>
		/// <param name="pause">shouldPause.</param>
		private void OnApplicationPause(bool pause)
		{
			paused = pause;
			// Resuming re-runs OnEnable, so the two-frame layout delay is applied again when
			// ExecuteOnEnable is false.
			if (!pause) OnEnable();
		}
		
		Vector3 currVelocity = Vector3.zero;
		
		float maxSpeed = 5;
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			overlay = Overlay;
			// Overlay is read only here, so changing it later has no effect. 10000 leaves
			// SmoothDamp effectively uncapped.
			maxSpeed = overlay ? 10000 : 5;
		}

		/// <summary>
		/// Calculates the layout input horizontal.
		/// </summary>
		public override void CalculateLayoutInputHorizontal()
		{
			if (_justEnabled > 0)
			{
				return;
			}
			base.CalculateLayoutInputHorizontal();

			int columnCount = 0;
			int rowCount = 0;

			if (m_Constraint == Constraint.FixedColumnCount)
			{
				columnCount = rowCount = m_ConstraintCount;
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				// The 0.001 keeps exact divisions from rounding up through float error. For
				// example, 6 children in 3 rows gives ceil(1.999) = 2.
				columnCount = rowCount = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
			}
			else
			{
				columnCount = 1;
				rowCount = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
			}
			
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				// Overwrites cellSize so the columns fill the width, and cells take the full
				// height. For example, width 750, 5 columns, spacing 10 and no padding give (750 -
				// 40) / 5 = 142. SetProperty marks the layout dirty only when the value changes.
				cellSize = new Vector2((rectTransform.rect.width - (m_ConstraintCount - 1) * spacing.x - padding.left - padding.right) / m_ConstraintCount, rectTransform.rect.height);
			}
			
			SetLayoutInputForAxis(
				padding.horizontal + (cellSize.x + spacing.x) * columnCount - spacing.x,
				padding.horizontal + (cellSize.x + spacing.x) * rowCount - spacing.x,
				-1, 0);
			
			_needSetLayoutHorizontal = true;
		}

		/// <summary>
		/// Calculates the layout input vertical.
		/// </summary>
		public override void CalculateLayoutInputVertical()
		{
			if (_justEnabled > 0)
			{
				return;
			}
			
			int rowCount = 0;
			
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				// A Line laid out along the horizontal axis always occupies a single row.
				rowCount = (Line && startAxis == Axis.Horizontal) ? 1 : Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				rowCount = m_ConstraintCount;
			}
			else
			{
				var width = rectTransform.rect.size.x;
				// One spacing is added back because n cells have n - 1 gaps. For example, width
				// 330, cell 100 and spacing 10 give 340 / 110 = 3.09, which floors to 3. At least
				// one column is always kept.
				var cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				rowCount = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
			}
			
			var minSpaceV = padding.vertical + (cellSize.y + spacing.y) * rowCount - spacing.y;
			
			SetLayoutInputForAxis(minSpaceV, minSpaceV, -1, 1);
			
			_needSetLayoutVertical = true;
		}

		/// <summary>
		/// Sets the layout horizontal.
		/// </summary>
		public override void SetLayoutHorizontal()
		{
			if (_justEnabled > 0)
			{
				return;
			}
			
			if (rectChildren.Count == 0)
				return;
			
			SetCellsAlongAxis(0);
			_needSetLayoutHorizontal = false;
		}

		/// <summary>
		/// Sets the layout vertical.
		/// </summary>
		public override void SetLayoutVertical()
		{
			if (_justEnabled > 0)
			{
				return;
			}
			
			if (rectChildren.Count == 0)
				return;
			
			SetCellsAlongAxis(1);
			_needSetLayoutVertical = false;
		}

		/// <summary>
		/// Sets the cells along axis.
		/// </summary>
		/// <param name="axis">Axis.</param>
		private void SetCellsAlongAxis(int axis)
		{
			// Normally a Layout Controller should only set horizontal values when invoked for the horizontal axis
			// and only vertical values when invoked for the vertical axis.
			// However, in this case we set both the horizontal and vertical position when invoked for the vertical axis.
			// Since we only set the horizontal position and not the size, it shouldn't affect children's layout,
			// and thus shouldn't break the rule that all horizontal layout must be calculated before all vertical layout.
			
			if (axis == 0)
			{
				// Only set the sizes when invoked for horizontal axis, not the positions.
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    var rect = rectChildren[i];

                    m_Tracker.Add(this, rect,
                                  DrivenTransformProperties.Anchors |
                                  DrivenTransformProperties.AnchoredPosition |
                                  DrivenTransformProperties.SizeDelta);

                    // Anchors at the top-left, so the insets set on the vertical pass count from
                    // the left and top edges.
                    rect.anchorMin = Vector2.up;
                    rect.anchorMax = Vector2.up;
                    rect.sizeDelta = cellSize;
                }
				return;
			}
			
			float width = rectTransform.rect.size.x;
			float height = rectTransform.rect.size.y;
			
			int cellCountX = 1;
			int cellCountY = 1;
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				cellCountX = m_ConstraintCount;
				
				cellCountY = (Line && startAxis == Axis.Horizontal) ? 1 : Mathf.CeilToInt(rectChildren.Count / (float)cellCountX - 0.001f);
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				cellCountY = m_ConstraintCount;
				cellCountX = Mathf.CeilToInt(rectChildren.Count / (float)cellCountY - 0.001f);
			}
			else
			{
				cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
				cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
			}
			
			// Bit 0 of the corner selects the right side and value / 2 selects the lower side. For
			// example, LowerLeft (2) gives x 0 and y 1.
			int cornerX = (int)startCorner % 2;
			int cornerY = (int)startCorner / 2;
			
			int actualCellCountX, actualCellCountY;
			if (startAxis == Axis.Horizontal)
			{
				cellsPerMainAxis = cellCountX;
				// The counts are clamped to the children actually present. For example, 3 children
				// with room for 5 columns use 3, which keeps centering and corner mirroring tight.
				actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
				actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
			}
			else
			{
				cellsPerMainAxis = cellCountY;
				actualCellCountY = Mathf.Clamp(cellCountY, 1, rectChildren.Count);
				actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
			}

			Vector2 requiredSpace = new Vector2(
				actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
				actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y
				);
			
			startOffset = new Vector2(
				GetStartOffset(0, requiredSpace.x),
				GetStartOffset(1, requiredSpace.y)
				);
			
			for (int i = 0; i < rectChildren.Count; i++)
			{
                int positionX;
                int positionY;
                
				if (Line)
				{
					if (startAxis == Axis.Horizontal)
					{
						positionX = i;
						positionY = 0;
					}
					else
					{
						positionX = 0;
						positionY = i;
					}
				}
				else
				{
					if (startAxis == Axis.Horizontal)
					{
						positionX = i % cellsPerMainAxis;
						positionY = i / cellsPerMainAxis;
					}
					else
					{
						positionX = i / cellsPerMainAxis;
						positionY = i % cellsPerMainAxis;
					}
				}

                if (cornerX == 1) positionX = actualCellCountX - 1 - positionX;
                if (cornerY == 1) positionY = actualCellCountY - 1 - positionY;

                SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize[0] + spacing[0]) * positionX, cellSize[0]);
                SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * positionY, cellSize[1]);
            }
			
			// In Line mode content runs along startAxis; in grid mode it grows across it. This is
			// the axis that scrolling and wrapping use.
			horizontalMove = Line ? (startAxis == Axis.Horizontal) : (startAxis == Axis.Vertical);
			
            if (rectChildren.Count <= 1) return;
            
			// Distance between the first two placed children times the child count gives the full
			// loop length. For example, a step of 110 with 6 children gives 660, so the wrap
			// threshold is 330. At least two children are needed, which is why the guard above
			// returns earlier.
			childrenSize = horizontalMove ? Mathf.Abs(rectChildren[0].position.x - rectChildren[1].position.x) : Mathf.Abs(rectChildren[0].position.y - rectChildren[1].position.y);
			childrenSize *= rectChildren.Count;
			childrenSize2 = childrenSize / 2f;
		}

		/// <summary>
		/// Sets the child along axis.
		/// </summary>
		/// <param name="rect">Rect.</param>
		/// <param name="axis">Axis.</param>
		/// <param name="pos">Position.</param>
		/// <param name="size">Size.</param>
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
            if (rect == null)
                return;

            m_Tracker.Add(this, rect,
                DrivenTransformProperties.Anchors |
                DrivenTransformProperties.AnchoredPosition |
                DrivenTransformProperties.SizeDelta);
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
		}
		
		/// <summary>
		/// Raises the late update event.
		/// </summary>
		void LateUpdate()
		{
			if (paused)
			{
				return;
			}
			
			if (_justEnabled > 0)
			{
				_justEnabled--;
				if (_justEnabled == 0)
					SetDirty();
			}
			
			if (_needSetLayoutHorizontal && _justEnabled == 0)
				SetLayoutHorizontal();
			
			if (_needSetLayoutVertical && _justEnabled == 0)
				SetLayoutVertical();

			if (rectChildren.Count == 0)
				return;

			// Clears a scroll request that no pending calculation is going to consume.
			if (scroll && !endDrag && !elastic)
				scroll = false;

			// While a drag is active, no automatic motion runs. The order matters: the snap target
			// is chosen first, then the edge checks, then one SmoothDamp step.
			if (!drag)
			{
				if (endDrag)
					EndDragCalculation();

				if (elastic)
					ElasticCalculation();

				if (toTop)
					ToTopCalculation();

				if (toBottom)
					ToBottomCalculation();

				if (move || top || bottom)
				{
					var direction = Vector3.zero;
					if (move)
					{
						// The target has been destroyed, so the nearest child is chosen again next
						// frame.
						if (moveTo == null)
						{
							endDrag = true;
							move = false;
							return;
						}
						direction = horizontalMove ? new Vector3(center.position.x - moveTo.position.x, 0, 0) :
							new Vector3(0, center.position.y - moveTo.position.y, 0);
						// A squared threshold of 0.00001 stops motion within about 0.003 units.
						if (direction.sqrMagnitude < 0.00001f)
						{
							move = false;
							return;
						}
					}
					else
					{
						// With no edge target, the elastic check runs next frame and picks one.
						if (moveToRect == null)
						{
							elastic = true;
							top = false;
							bottom = false;
							return;
						}
						if (top)
						{
							direction = new Vector3(0, yMax - moveToRect.position.y - (overlay ? moveToRect.rect.yMax : moveToRect.rect.yMax / height), 0);
							if (direction.sqrMagnitude < 0.00001f)
							{
								top = false;
								return;
							}
						}
						else
						if (bottom)
						{
							direction = new Vector3(0, yMin - moveToRect.position.y - (overlay ? moveToRect.rect.yMin : moveToRect.rect.yMin / height), 0);
							if (direction.sqrMagnitude < 0.00001f)
							{
								bottom = false;
								return;
							}
						}
					}
					// Eases toward the target over roughly 0.2 s, capped by maxSpeed. currVelocity
					// carries over between frames and between targets.
					grid.position = Vector3.SmoothDamp(grid.position, grid.position + direction, ref currVelocity, 0.2f, maxSpeed, Time.deltaTime);
				}
			}
			
			if (!Loop)
				return;

            if (rectChildren.Count <= 1) return;
            
            for (var i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];
                var dir = horizontalMove ? child.position.x - center.position.x : child.position.y - center.position.y;
                // A child more than half a loop from the center jumps a full loop to the other
                // side. With a loop of 660, a child at +340 moves to -320.
                if (dir > childrenSize2)
                {
                    child.position = horizontalMove ? new Vector3(child.position.x - childrenSize, child.position.y, child.position.z) : new Vector3(child.position.x, child.position.y - childrenSize, child.position.z);
                }
                else if (-dir > childrenSize2)
                {
                    child.position = horizontalMove ? new Vector3(child.position.x + childrenSize, child.position.y, child.position.z) : new Vector3(child.position.x, child.position.y + childrenSize, child.position.z);
                }
            }
        }

		/// <summary>
		/// Change the specified child, begin and force.
		/// </summary>
		/// <param name="child">Child.</param>
		/// <param name="begin">If set to <c>true</c> begin.</param>
		/// <param name="force">If set to <c>true</c> force.</param>
		public bool Change(Transform child, bool begin, bool force = false)
		{
			var dir = horizontalMove ? child.position.x - center.position.x : child.position.y - center.position.y;
			
			if (begin)
			{
				// Operator precedence makes force bypass all three conditions, so a forced call
				// always wraps the child.
				if (dir > childrenSize2 && !top && !toTop || force)
				{
					// Moves the child back by one full loop length and makes it the last sibling.
					// The bottom target is refreshed because the last child has changed.
					child.position = horizontalMove ? new Vector3(child.position.x - childrenSize, child.position.y, child.position.z) : new Vector3(child.position.x, child.position.y - childrenSize, child.position.z);
					child.SetAsLastSibling();
					if (bottom) ToBottomCalculation();
					return true;
				}
			}
			else
			{
				if (-dir > childrenSize2 && !bottom && !toBottom || force)
				{
					// Moves the child forward by one full loop length and makes it the first
					// sibling. The top target is refreshed because the first child has changed.
					child.position = horizontalMove ? new Vector3(child.position.x + childrenSize, child.position.y, child.position.z) : new Vector3(child.position.x, child.position.y + childrenSize, child.position.z);
					child.SetAsFirstSibling();
					if (top) ToTopCalculation();
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Move the specified moveTo.
		/// </summary>
		/// <param name="moveTo">MoveTo.</param>
		public void Move(Transform moveTo)
		{
			move = true;
			this.moveTo = moveTo;
			// Cancels the snap and edge motions so only this move runs.
			endDrag = elastic = top = bottom = false;
		}

		/// <summary>
		/// Ends the drag.
		/// </summary>
		public void EndDrag()
		{
			drag = false;
			endDrag = true;
		}
		
		/// <summary>
		/// Ends the drag calculation.
		/// </summary>
		private void EndDragCalculation()
		{
			// The flag stays set while scroll is pending or until scrollEndTime passes, so the
			// nearest child is chosen again every frame during that window.
			if (!scroll)
			{
				if (Time.realtimeSinceStartup > scrollEndTime)
				{
					endDrag = false;
				}
			}
			else
			{
				scroll = false;
			}
			
			if (rectChildren.Count == 0)
				return;

			move = true;
			moveTo = rectChildren[0];
			
			float dir;
			float min;
			// Same expression as horizontalMove, written the other way round.
			var horizontal = startAxis == (Line ? Axis.Horizontal : Axis.Vertical);
			
			if (horizontal)
				min = Mathf.Abs(moveTo.position.x - center.position.x);
			else
				min = Mathf.Abs(moveTo.position.y - center.position.y);
			
			for (int i = 1; i < rectChildren.Count; i++)
			{
				var child = rectChildren[i];
				if (horizontal)
					dir = Mathf.Abs(child.position.x - center.position.x);
				else
					dir = Mathf.Abs(child.position.y - center.position.y);
				// The comparison is strict, so on a tie the earlier child stays the target.
				if (dir < min)
				{
					min = dir;
					moveTo = child;
				}
			}
		}

		/// <summary>
		/// Tos the top.
		/// </summary>
		private void ToTop()
		{
			drag = toBottom = elastic = false;
			toTop = true;
		}

		/// <summary>
		/// Tos the top calculation.
		/// </summary>
		private void ToTopCalculation()
		{
			// If rectChildren is empty, the index throws and moveToRect becomes null. LateUpdate
			// then treats that as having no target and switches to the elastic check.
			try
			{
				if (!scroll)
				{
					if (Time.realtimeSinceStartup > scrollEndTime)
					{
						toTop = false;
					}
				}
				else
				{
					scroll = false;
				}
				// top is set even after toTop clears, so the edge easing continues until the
				// distance falls below the threshold.
				top = true;
				moveToRect = rectChildren[0];
			}
			catch
			{
				moveToRect = null;
			}
		}

		/// <summary>
		/// Tos the bottom.
		/// </summary>
		private void ToBottom()
		{
			drag = toTop = elastic = false;
			toBottom = true;
		}

		/// <summary>
		/// Tos the bottom calculation.
		/// </summary>
		private void ToBottomCalculation()
		{
			try
			{
				if (!scroll)
				{
					if (Time.realtimeSinceStartup > scrollEndTime)
					{
						toBottom = false;
					}
				}
				else
				{
					scroll = false;
				}
				bottom = true;
				moveToRect = rectChildren[rectChildren.Count - 1];
			}
			catch
			{
				moveToRect = null;
			}
		}

		/// <summary>
		/// Elastic this instance.
		/// </summary>
		public void Elastic()
		{
			Scroll();
			drag = toTop = toBottom = false;
			elastic = true;
		}

		/// <summary>
		/// Elastics the calculation.
		/// </summary>
		private void ElasticCalculation()
		{
			try
			{
				if (!scroll)
				{
					if (Time.realtimeSinceStartup > scrollEndTime)
					{
						elastic = false;
					}
				}
				else
				{
					scroll = false;
				}
				var minChild = rectChildren[0];
				var maxChild = rectChildren[0];
				foreach (RectTransform child in rectChildren)
				{
					if (child.position.y > maxChild.position.y)
					{
						maxChild = child;
					}
					else
					if (child.position.y < minChild.position.y)
					{
						minChild = child;
					}
				}
				var maxDir = yMax - maxChild.position.y - (overlay ? maxChild.rect.yMax : maxChild.rect.yMax / height);
				// A positive value means the highest child's top edge sits below the parent's top
				// edge.
				if (maxDir > 0)
				{
					top = true;
					moveToRect = maxChild;
				}
				else
				{
					// A positive value means the lowest child's bottom edge sits above the
					// parent's bottom edge.
					var minDir = minChild.position.y + (overlay ? minChild.rect.yMin : minChild.rect.yMin / height) - yMin;
					if (minDir > 0)
					{
						// Both edges are measured here with maxDir <= 0, so -maxDir is how far the
						// top overhangs. With a bottom gap of 50 and a top overhang of 30,
						// aligning the bottom would open a 20 gap at the top, so the top is
						// aligned instead.
						if (minDir > -maxDir)
						{
							top = true;
							moveToRect = maxChild;
						}
						else
						{
							bottom = true;
							moveToRect = minChild;
						}
					}
				}
			}
			catch
			{
				moveToRect = null;
			}
		}

		/// <summary>
		/// Scroll this instance.
		/// </summary>
		public void Scroll()
		{
			scroll = true;
			// The ToTop, ToBottom, Elastic and EndDrag calculations keep their flags set until
			// this 0.2 s window passes.
			scrollEndTime = Time.realtimeSinceStartup + 0.2f;
		}

		/// <summary>
		/// Delayeds to top.
		/// </summary>
		/// <param name="delay">Delay.</param>
		public void DelayedToTop(float delay)
		{
			scroll = true;
			scrollEndTime = Time.realtimeSinceStartup + delay;
			ToTop();
		}

		/// <summary>
		/// Delayeds to top fast.
		/// </summary>
		/// <param name="delay">Delay.</param>
		public void DelayedToTopFast(float delay)
		{
			var gridRect = (RectTransform)grid;
			// This local shadows the property, which is read through this. It snaps the grid's top
			// edge to the parent's top edge at once, then starts the eased to-top motion.
			var yMax = this.yMax - (overlay ? gridRect.rect.yMax : gridRect.rect.yMax / height);
			grid.position = new Vector3(grid.position.x, yMax, grid.position.z);
			scroll = true;
			scrollEndTime = Time.realtimeSinceStartup + delay;
			ToTop();
		}
		
		/// <summary>
		/// Begins the drag.
		/// </summary>
		public void BeginDrag()
		{
			// toTop and toBottom are left set, but they are ignored while drag is true.
			drag = true;
			move = top = bottom = elastic = endDrag = false;
		}
		
	}
}
