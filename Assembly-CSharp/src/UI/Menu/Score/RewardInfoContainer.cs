    /*
     * Holds the values a reward display reads: four Vector3 positions, five integer amounts and
     * five visibility flags, each kept in its own EZData property. Every value comes as a pair: a
     * read-only accessor that returns the EZData property object, and a plain property that reads
     * and writes through it. Holders of the property object and users of the plain value therefore
     * see the same stored value. The class has no logic of its own; any linking between a
     * position, its amount and its flag is left to callers.
     */
    using EZData;
    using UnityEngine;

    namespace UI.Menu.Score
    {
        public class RewardInfoContainer
        {
            /// <summary>
            /// Position fields share names with the amount fields, but nothing here ties a position
            /// to its amount.
            /// </summary>
            private readonly EZData.Property<Vector3> _privateCoinPositionProperty = new EZData.Property<Vector3>();
            private readonly EZData.Property<Vector3> _privateCrystalPositionProperty = new EZData.Property<Vector3>();
            private readonly EZData.Property<Vector3> _privateUserXpPositionProperty = new EZData.Property<Vector3>();
            private readonly EZData.Property<Vector3> _privateKillsPositionProperty = new EZData.Property<Vector3>();
            /// <summary>
            /// Amounts to add per category; CharacterXpGained is the only amount without a matching
            /// position.
            /// </summary>
            private readonly EZData.Property<int> _privateCoinsAddProperty = new EZData.Property<int>();
            private readonly EZData.Property<int> _privateCrystalsAddProperty = new EZData.Property<int>();
            private readonly EZData.Property<int> _privateUserXpAddProperty = new EZData.Property<int>();
            private readonly EZData.Property<int> _privateKillsAddProperty = new EZData.Property<int>();
            private readonly EZData.Property<int> _privateCharacterXpGainedProperty = new EZData.Property<int>();
            /// <summary>
            /// These four flags are built with an explicit false start value.
            /// </summary>
            private readonly EZData.Property<bool> _privateUserXpAddVisibleProperty = new EZData.Property<bool>(false);
            private readonly EZData.Property<bool> _privateCharacterXpGainedVisibleProperty = new EZData.Property<bool>(false);
            private readonly EZData.Property<bool> _privateCoinsAddVisibleProperty = new EZData.Property<bool>(false);
            private readonly EZData.Property<bool> _privateCrystalsAddVisibleProperty = new EZData.Property<bool>(false);
            /// <summary>
            /// Built with the parameterless constructor, unlike the other four flags, so its start
            /// value is EZData's default.
            /// </summary>
            private readonly EZData.Property<bool> _privateKillsAddVisibleProperty = new EZData.Property<bool>();
            /// <summary>
            /// The backing field is readonly, so every call returns the same object, and anything
            /// holding it stays attached for the container's lifetime.
            /// </summary>
            public EZData.Property<UnityEngine.Vector3> CoinPositionProperty
            {
                get
                {
                    return _privateCoinPositionProperty;
                }
            }

            /// <summary>
            /// Reads and writes go straight through CoinPositionProperty, so setting the value here
            /// is seen by anyone holding that property object.
            /// </summary>
            public UnityEngine.Vector3 CoinPosition
            {
                get
                {
                    return CoinPositionProperty.GetValue();
                }
                set
                {
                    CoinPositionProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Same readonly backing: the returned object never changes.
            /// </summary>
            public EZData.Property<UnityEngine.Vector3> CrystalPositionProperty
            {
                get
                {
                    return _privateCrystalPositionProperty;
                }
            }

            /// <summary>
            /// Setting this leaves CrystalsAdd and CrystalsAddVisible untouched, since nothing here
            /// links them.
            /// </summary>
            public UnityEngine.Vector3 CrystalPosition
            {
                get
                {
                    return CrystalPositionProperty.GetValue();
                }
                set
                {
                    CrystalPositionProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the user XP position.
            /// </summary>
            public EZData.Property<UnityEngine.Vector3> UserXpPositionProperty
            {
                get
                {
                    return _privateUserXpPositionProperty;
                }
            }

            /// <summary>
            /// Independent of UserXpAdd and UserXpAddVisible; callers set each one themselves.
            /// </summary>
            public UnityEngine.Vector3 UserXpPosition
            {
                get
                {
                    return UserXpPositionProperty.GetValue();
                }
                set
                {
                    UserXpPositionProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the kills position.
            /// </summary>
            public EZData.Property<UnityEngine.Vector3> KillsPositionProperty
            {
                get
                {
                    return _privateKillsPositionProperty;
                }
            }

            /// <summary>
            /// Stored as a full Vector3; no part of it is clamped or checked.
            /// </summary>
            public UnityEngine.Vector3 KillsPosition
            {
                get
                {
                    return KillsPositionProperty.GetValue();
                }
                set
                {
                    KillsPositionProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the coin amount.
            /// </summary>
            public EZData.Property<int> CoinsAddProperty
            {
                get
                {
                    return _privateCoinsAddProperty;
                }
            }

            /// <summary>
            /// Plain int stored as given, with no range check, so negative or zero amounts are kept
            /// as is.
            /// </summary>
            public int CoinsAdd
            {
                get
                {
                    return CoinsAddProperty.GetValue();
                }
                set
                {
                    CoinsAddProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the crystal amount.
            /// </summary>
            public EZData.Property<int> CrystalsAddProperty
            {
                get
                {
                    return _privateCrystalsAddProperty;
                }
            }

            /// <summary>
            /// Stored unchanged; showing it depends on CrystalsAddVisible, which starts false.
            /// </summary>
            public int CrystalsAdd
            {
                get
                {
                    return CrystalsAddProperty.GetValue();
                }
                set
                {
                    CrystalsAddProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the user XP amount.
            /// </summary>
            public EZData.Property<int> UserXpAddProperty
            {
                get
                {
                    return _privateUserXpAddProperty;
                }
            }

            /// <summary>
            /// Stored unchanged and separate from CharacterXpGained, which is a different field.
            /// </summary>
            public int UserXpAdd
            {
                get
                {
                    return UserXpAddProperty.GetValue();
                }
                set
                {
                    UserXpAddProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the kills amount.
            /// </summary>
            public EZData.Property<int> KillsAddProperty
            {
                get
                {
                    return _privateKillsAddProperty;
                }
            }

            /// <summary>
            /// Stored unchanged; its flag KillsAddVisible has no explicit start value.
            /// </summary>
            public int KillsAdd
            {
                get
                {
                    return KillsAddProperty.GetValue();
                }
                set
                {
                    KillsAddProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for character XP gained.
            /// </summary>
            public EZData.Property<int> CharacterXpGainedProperty
            {
                get
                {
                    return _privateCharacterXpGainedProperty;
                }
            }

            /// <summary>
            /// The one amount with no matching position, though it has its own visibility flag.
            /// </summary>
            public int CharacterXpGained
            {
                get
                {
                    return CharacterXpGainedProperty.GetValue();
                }
                set
                {
                    CharacterXpGainedProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the user XP flag.
            /// </summary>
            public EZData.Property<bool> UserXpAddVisibleProperty
            {
                get
                {
                    return _privateUserXpAddVisibleProperty;
                }
            }

            /// <summary>
            /// Starts false and stays false until a caller sets it.
            /// </summary>
            public bool UserXpAddVisible
            {
                get
                {
                    return UserXpAddVisibleProperty.GetValue();
                }
                set
                {
                    UserXpAddVisibleProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the character XP flag.
            /// </summary>
            public EZData.Property<bool> CharacterXpGainedVisibleProperty
            {
                get
                {
                    return _privateCharacterXpGainedVisibleProperty;
                }
            }

            /// <summary>
            /// Starts false; setting CharacterXpGained does not change it.
            /// </summary>
            public bool CharacterXpGainedVisible
            {
                get
                {
                    return CharacterXpGainedVisibleProperty.GetValue();
                }
                set
                {
                    CharacterXpGainedVisibleProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the coin flag.
            /// </summary>
            public EZData.Property<bool> CoinsAddVisibleProperty
            {
                get
                {
                    return _privateCoinsAddVisibleProperty;
                }
            }

            /// <summary>
            /// Starts false; a new CoinsAdd value does not raise it.
            /// </summary>
            public bool CoinsAddVisible
            {
                get
                {
                    return CoinsAddVisibleProperty.GetValue();
                }
                set
                {
                    CoinsAddVisibleProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the crystal flag.
            /// </summary>
            public EZData.Property<bool> CrystalsAddVisibleProperty
            {
                get
                {
                    return _privateCrystalsAddVisibleProperty;
                }
            }

            /// <summary>
            /// Starts false, like the coin and XP flags.
            /// </summary>
            public bool CrystalsAddVisible
            {
                get
                {
                    return CrystalsAddVisibleProperty.GetValue();
                }
                set
                {
                    CrystalsAddVisibleProperty.SetValue(value, false);
                }
            }

            /// <summary>
            /// Returns the fixed property object for the kills flag.
            /// </summary>
            public EZData.Property<bool> KillsAddVisibleProperty
            {
                get
                {
                    return _privateKillsAddVisibleProperty;
                }
            }

            /// <summary>
            /// Its start value comes from the parameterless EZData constructor rather than an
            /// explicit false.
            /// </summary>
            public bool KillsAddVisible
            {
                get
                {
                    return KillsAddVisibleProperty.GetValue();
                }
                set
                {
                    KillsAddVisibleProperty.SetValue(value, false);
                }
            }
        }
    }
