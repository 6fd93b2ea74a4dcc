/*
 * Builds and runs one playable level. The constructor first reads a bomb file, which holds an
 * intro sentence followed by bomb parameters. It then reads a character grid and turns each
 * character into a Tile, and, for pickups, enemies, switches, bombs, the start and the exit, into
 * entries in the entity lists. Update advances the player and those lists each frame, resolves
 * pickups, projectiles and deaths, and opens the exit once every placed bomb has been collected;
 * Draw renders the background, the visible tiles and the entities. Bombs must load before tiles
 * because bomb characters index the parsed bomb list, and one seeded Random drives every texture
 * variant and decoration pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace SimpleSeriesPlateformer
{
    
    /// <summary>
    /// Creates its own ContentManager per level; Dispose unloads everything that was loaded through
    /// it.
    /// </summary>
    class Level : IDisposable
    {
        
        const int EntityLayer = 2;
        const int PointsPerSecond = 5;

        // Level Game
        private Tile[,] tiles;

        private Texture2D layer;
        public float timerWin = 2.0f;
        public float timerLose = 3.5f;
        private Vector2 camDir;
        /// <summary>
        /// Set by UpdateBombs when a bomb timer runs out. While it is set and the player is dead or
        /// out of time, Update no longer applies physics to the player. The constructor resets it
        /// to false.
        /// </summary>
        public bool bombExploded = false;
        /// <summary>
        /// Position of the bomb whose timer ran out, recorded at the same moment bombExploded is
        /// set.
        /// </summary>
        public Vector2 bombExplodedPos;

        private int nbLives;
        private int nbKnives;

        // Entities in the level.
        private Player player;
        private Exit sortie;
        /// <summary>
        /// Reset to -1 when the bomb file is read and again each time a bomb is collected.
        /// </summary>
        private int savedBombIndex;

        private int levelIndex;
        private Vector2 bgPosition;
        private string remainingBombsSTR;
        private Vector2 start;
        private float levelSizeX;
        private float levelSizeY;
        
        private int score;
        private string scoreSTR;
        private bool reachedExit;
        private TimeSpan timeRemaining;

        private ContentManager content;

        /// <summary>
        /// Entity lists filled while the grid loads. The Update methods remove items as they are
        /// collected, and Draw renders whatever remains.
        /// </summary>
        private List<Gem> gems = new List<Gem>();
        private List<Enemy> enemies = new List<Enemy>();
        public List<Switch> switchs = new List<Switch>();
        private List<Tile> phantomTiles = new List<Tile>();
        /// <summary>
        /// One entry per bomb line of the bomb file, in file order. Grid characters '1' to '9'
        /// select entries 0 to 8, and bombs holds the instances actually placed in the grid.
        /// </summary>
        private List<Bomb> bombParameters = new List<Bomb>();
        private List<Bomb> bombs = new List<Bomb>();
        private List<Deco> decoration = new List<Deco>();
        private List<Life> lives = new List<Life>();
        private List<Knife> knives = new List<Knife>();
        /// <summary>
        /// Sum of the point values of every gem placed in the grid, added up by LoadGemTile; for
        /// example, three coins and one diamond give 130.
        /// </summary>
        public int TotalMoney = 0;

        /// <summary>
        /// Fixed seed, so the same sequence of calls yields the same tile variants and decorations
        /// each time a level is built. Every variant pick and decoration roll shares this one
        /// generator, so changing the grid or the load order shifts all later picks.
        /// </summary>
        public Random random = new Random(452272);

        private bool gamePaused = false;
        private String textIntro;

        public bool GamePaused
        {
            get { return gamePaused; }
            set { gamePaused = value; }
        }

        public String TextIntro
        {
            get { return textIntro; }
            set { textIntro = value; } 
        }
        public Vector2 CamDir
        {
            set { camDir = value; }
        }

        public int NbLives
        {
            get { return nbLives; }
            set { nbLives = value; }
        }

        public int NbKnives
        {
            get { return nbKnives; }
            set { nbKnives = value; }
        }

        public Player Player
        {
            get { return player; }
        }
        
        public Vector2 BgPosition
        {
            get { return bgPosition; }
            set { bgPosition = value; }
        }

        /// <summary>
        /// Counts the bombs still in the list. Collected bombs are removed, and when this reaches
        /// zero UpdateBombs opens the exit.
        /// </summary>
        public int RemainingBombs
        {
            get { return bombs.Count; }
        }

        /// <summary>
        /// Cached text of the bomb count. It is refreshed in the constructor and whenever a bomb is
        /// collected, not on each read.
        /// </summary>
        public string RemainingBombsSTR
        {
           get { return remainingBombsSTR; }
        }

        public float LevelSizeX
        {
            get { return levelSizeX; }
        }

        public float LevelSizeY
        {
            get { return levelSizeY; }
        }

        public int Score
        {
            get { return score; }
        }

        public string ScoreSTR
        {
            get { return scoreSTR; }
        }

        public bool ReachedExit
       {
            get { return reachedExit; }
        }

       public TimeSpan TimeRemaining
        {
            get { return timeRemaining; }
        }

        public ContentManager Content
        {
            get { return content; }
        }
        
        #region Loading

        /// <summary>
        /// Sentinel meaning no exit has been seen yet. LoadExitTile rejects a second exit and
        /// LoadTiles rejects a level with none.
        /// </summary>
        static readonly Point InvalidPosition = new Point(-1, -1);

        Point exit = InvalidPosition;
        
        /// <summary>
        /// Constructs a new level.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider that will be used to construct a ContentManager.
        /// </param>
        /// <param name="path">
        /// The path of the file containing the tile data.
        /// </param>
        public Level(IServiceProvider serviceProvider, string path, string pathBombs, int nbLive, string background, int nbKnive, int levelIdx)
        {
            // Create a new content manager to load content used just by this level.
            content = new ContentManager(serviceProvider, "Content");
            TotalMoney = 0;
            timerWin = 2.0f;
            timerLose = 3.5f;
            bombExploded = false;

            nbLives = nbLive;
            nbKnives = nbKnive;
            levelIndex = levelIdx;
            // Every level starts with two minutes. Within this class, only the post-exit countdown
            // in Update lowers it.
            timeRemaining = TimeSpan.FromMinutes(2.0);

            // Must run before LoadTiles, because each bomb character looks up its parameters by
            // position in the list this fills.
            LoadBombs(pathBombs);
            LoadTiles(path);

            // Initial cached strings. The update code refreshes them whenever bombs or score
            // change.
            remainingBombsSTR = bombs.Count.ToString();
            scoreSTR = score.ToString();

            // Animating layer.
            layer = Content.Load<Texture2D>("Backgrounds/"+background);
            // Needs Height, so it runs after LoadTiles; it aligns the image's bottom edge with the
            // grid's bottom edge. For a 960-pixel-tall grid and a 720-pixel image, it starts at y
            // = 240.
            bgPosition = new Vector2(0.0f, Height * Tile.Size.Y- layer.Height);

            #region Loading sounds

            // DropDownTile, UpdateBombs and OnExitReached play these sounds, so they have to be
            // loaded before the first Update.
            exitReachedSound = Content.Load<SoundEffect>("Sounds/ExitReached");
            noNoNoSound = Content.Load<SoundEffect>("Sounds/NoNoNo");
            fallingSound = Content.Load<SoundEffect>("Sounds/falling");
            stalagSound = Content.Load<SoundEffect>("Sounds/stalag");

            #endregion
        }
        
        /// <summary>
        /// Starts a FLAMES particle generator every ten columns along the bottom edge of the level,
        /// each placed at the column five further on. A 40-column level gets generators at columns
        /// 5, 15, 25 and 35.
        /// </summary>
        public void AddFlamesParts()
        {
            for (var i = 0; i < Width; i+=10) {
                var gen = SimpleSeriesPlateformer.LowLevel.CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.FLAMES);
                gen.Ark_GenSetCoordXY((i + 5) * Tile.Width, Height * Tile.Height);
            }
        }

        /// <summary>
        /// Reads the bomb file. The first line is kept as textIntro. Each later line becomes a Bomb
        /// template in bombParameters, built from three numbers read in the order breakVal, timer,
        /// ascii.
        /// </summary>
        private void LoadBombs(string path)
        {
            savedBombIndex = -1;

            using (StreamReader reader = new StreamReader(path))
            {
                int breakVal = 0;
                float timer = 0;
                int ascii = 0;

                // Read the first line, then use this to get the expected width of each line.
                string line = reader.ReadLine();
                int index = line.Length - 1;
                int firstIndex = -1;
                bool isLevelIntro = true;

                while (line != null)
                {
                    if (isLevelIntro) // On regarde si c'est la première ligne (donc la phrase d'intro)
                    {
                        isLevelIntro = false;
                        textIntro = line;
                    }
                    else
                    {
                        // Counters are reset for each line, because each number is built up by
                        // adding one digit at a time.
                        breakVal = 0;
                        timer = 0;
                        ascii = 0;
                        index = line.Length - 1;
                        firstIndex = -1;

                        // Reads digits right to left, weighting each by the next power of ten. For
                        // the line "300 40 2" this yields ascii 2, timer 40 and breakVal 300.
                        // Fields must hold only digits and be separated by exactly one space.
                        while (!line[index].Equals(' '))
                        {
                            ascii += (line[index] - '0') * (int)Math.Pow(10, ++firstIndex);
                            index--;
                        }
                        // Steps over the single space between two fields.
                        index--;
                        firstIndex = -1;
                        while (!line[index].Equals(' '))
                        {
                            timer += (line[index] - '0') * (int)Math.Pow(10, ++firstIndex);
                            index--;
                        }
                        index--;
                        firstIndex = -1;
                        // The first field runs to the start of the line, so it needs no separator
                        // in front of it.
                        while (index >= 0)
                        {
                            breakVal += (line[index] - '0') * (int)Math.Pow(10, ++firstIndex);
                            index--;
                        }

                        bombParameters.Add(new Bomb(this, "Bomb", timer, breakVal, ascii));
                    }
                    // Read the next line.
                    line = reader.ReadLine();
                }
            }
        }

        /// <summary>
        /// Reads the grid file, checks that it is rectangular, and converts every character into a
        /// tile and any attached entity.
        /// </summary>
        private void LoadTiles(string path)
        {
            // Load the level and ensure all of the lines are the same length.
            int width;
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(path))
            {
                // Read the first line, then use this to get the expected width of each line.
                string line = reader.ReadLine();
                // The first line sets the width; every later line must match it or loading throws.
                width = line.Length;

                while (line != null)
                {
                    lines.Add(line);
                    if (line.Length != width)
                    {
                        throw new Exception(String.Format("The length of line {0} is different from all preceeding lines.", lines.Count));
                    }

                    // Read the next line.
                    line = reader.ReadLine();
                }
            }
            // Allocate the tile grid.
            levelSizeX = width * Tile.Size.X;
            // Pixel size of the whole level, in Tile.Size units per cell.
            levelSizeY = lines.Count * Tile.Size.Y;

            // Indexed [column, row], so x comes first everywhere tiles is accessed.
            tiles = new Tile[width, lines.Count];

            // Loop over every tile position,
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    // to load each tile.
                    char tileType = lines[y][x];
                    tiles[x, y] = LoadTile(tileType, x, y);
                    // Decoration inspects the tile above, which already exists because rows are
                    // processed top to bottom. It also draws from the shared Random, so it affects
                    // every later variant pick.
                    AddDecoration(x, y);
                }
            }

            // Verify that the level has a beginning and an end.
            if (Player == null)
            {
                // Player is only created by LoadStartTile, so a null here means the grid had no
                // '*'.
                throw new NotSupportedException("A level must have a starting point.");
            }
            if (exit == InvalidPosition)
            {
                throw new NotSupportedException("A level must have an exit.");
            }

        }

        /// <summary>
        /// One flag per knife slot. UpdateKnives and Draw map level indices 5, 6, 8, 16 and 22 to
        /// slots 0 to 4; once a slot's flag is set, that level's knives are neither updated nor
        /// drawn.
        /// </summary>
        public bool[] KnifeCollected = new bool[5];

        /// <summary>
        /// Adds at most one decoration, standing on top of a surface tile, meaning a non-passable
        /// tile with a passable tile directly above it. The top row never qualifies, because it has
        /// no row above.
        /// </summary>
        private void AddDecoration(int x, int y)
        {
            int toAdd;
            int decoPlanteVariability = 5;
            int decoRockVariability = 5;
            int decoSoilVariability = 5;
            if (y - 1 >= 0 && tiles[x, y].Collision != TileCollision.Passable && tiles[x, y - 1].Collision == TileCollision.Passable)
            {
                switch (tiles[x, y].type)
                {
                    // Movable tiles shift position, so nothing is placed on them.
                    case TileType.Movable:
                        return;
                    case TileType.Breakable:
                        // random.Next(8) yields 0 to 7, so about five in eight breakable surface
                        // tiles get one of Plant0 to Plant4 and the rest get nothing. Only plants
                        // also pass the cell coordinates.
                        toAdd = random.Next(decoPlanteVariability + 3);
                        if (toAdd < decoPlanteVariability)
                            decoration.Add(new Deco(this, "Plant" + toAdd, new Vector2(x * Tile.Size.X + Tile.Size.X / 2, y * Tile.Size.Y), new Vector2(x, y)));
                        break;
                    case TileType.Regular:
                        if (tiles[x, y].Collision == TileCollision.Platform)
                        {
                            // random.Next(6) yields 0 to 5, and values 0 to 4 pick Rock0 to Rock4,
                            // so a platform surface gets a rock about five times in six.
                            toAdd = random.Next(decoRockVariability + 1);
                            if (toAdd < decoPlanteVariability)
                                decoration.Add(new Deco(this, "Rock" + toAdd, new Vector2(x * Tile.Size.X + Tile.Size.X / 2, y * Tile.Size.Y)));
                        }
                        else
                        {
                            // Same roll for the remaining regular surfaces: values 0 to 4 give
                            // Nugget0 to Nugget4, and 5 gives nothing.
                            toAdd = random.Next(decoSoilVariability + 1);
                            if (toAdd < decoPlanteVariability)
                                decoration.Add(new Deco(this, "Nugget" + toAdd, new Vector2(x * Tile.Size.X + Tile.Size.X / 2, y * Tile.Size.Y)));
                        }
                        break;
                }
            }
           
        }

        /// <summary>
        /// Loads an individual tile's appearance and behavior.
        /// </summary>
        /// <param name="tileType">
        ///the foolowing letters:
        ///   Between 1 and 9 : Bomb described by the matching line of the bomb file
        ///   '.'      : Air (Passable).
        ///   '\''     : Coin
        ///   'u'      : Diamond
        ///   'n'      : Treasure
        ///   '~'      : Breakable Block (Platform) that breaks if the player stand on it.
        ///   'd'      : Disappearing Block (Platform)
        ///   '!'      : Life
        ///   'K'      : Knife
        ///   '-'      : Block (Platform)
        ///   '('      : Platform
        ///   ':','@'  : Block (Passable)
        ///   '='      : Block (Impassable)
        ///   'X'      : Exit (Passable). 
        ///   '<','>'  : Horizontal Movable
        ///   '^'      : Vertical Movable
        ///   'V'      : Stalactite
        ///   'A'      : Lethal tile
        ///   'B'      : Blue Phantom
        ///   'R'      : Red Phantom
        ///   '&'      : Switch
        ///   'm'      : MonsterA
        ///   's'      : Snake
        ///   'r'      : Robot
        ///   'O'      : Rock
        ///   'f'      : Flames
        ///   'H'      : Skeleton
        ///   'W'      : Bat
        ///   '*'      : Player Start
        /// </param>
        /// <param name="x">
        /// The tile's x coordinate in the processed level.
        /// </param>
        /// <param name="y">
        /// The tile's y coordinate in the processed level.
        /// </param>

        private Tile LoadTile(char tileType, int x, int y)
        {
            // The character decides both the Tile stored in the grid and any entity added to the
            // level lists. Entity characters return an empty passable tile, so every cell still
            // holds a tile.
            switch (tileType)
            {
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    // The character is passed on as its char code, so '1' arrives as 49;
                    // LoadBombTile subtracts 49 from it.
                    return LoadBombTile(x, y, tileType);

                case '\'':
                    return LoadGemTile(x, y, 10);

                case 'u':
                    return LoadGemTile(x, y, 100);

                case 'n':
                    return LoadGemTile(x, y, 1000);

                case '~':
                    // Breakable blocks start at their cell's pixel position with a downward
                    // direction and use one of two texture variants.
                    return LoadMovableTile("Breakable", TileCollision.Platform, TileType.Breakable, new Vector2(x * Tile.Size.X, y * Tile.Size.Y), new Vector2(0f, 1f), 2);

                case 'd':
                    return LoadTile("Disappearing", TileCollision.Platform, TileType.Disappearing, 1);

                case '.':
                    return new Tile(null, TileCollision.Passable);

                case '!':
                    return LoadLifeTile(x, y);

                case 'K':
                    return LoadKnifeTile(x, y);

                case '-':
                    return LoadVarietyTile("BlockB", 3, TileCollision.Platform);

                case '(':
                    return LoadTile("Platform", TileCollision.Platform);

                case ':':
                    return LoadVarietyTile("BlockB", 3, TileCollision.Passable);

                case '=':
                    return LoadVarietyTile("BlockA", 6, TileCollision.Impassable);

                case '*':
                    return LoadStartTile(x, y);

                case 'X':
                    return LoadExitTile(x, y);

                case '<':
                case '>':
                    // Both arrows create the same tile, starting with direction (-1, 0).
                    return LoadMovableTile("MovableH", TileCollision.Platform, TileType.Movable, new Vector2(x * Tile.Size.X, y * Tile.Size.Y), new Vector2(-1f, 0f), 1);

                case '^':
                    return LoadMovableTile("MovableV", TileCollision.Platform, TileType.Movable, new Vector2(x * Tile.Size.X, y * Tile.Size.Y), new Vector2(0f, -1f), 1);

                case 'V':
                    // Stalactites are passable, fall downward and use one of two texture variants.
                    return LoadMovableTile("Stalactite", TileCollision.Passable, TileType.Stalactite, new Vector2(x * Tile.Size.X, y * Tile.Size.Y), new Vector2(0f, 1f), 2);

                case 'A':
                    return LoadLethalTile("Lethal", TileCollision.Impassable);

                case '@':
                    return LoadVarietyTile("BlackB", 3, TileCollision.Passable);

                case 'B':
                    return LoadPhantomTile("PhantomBlue", TileCollision.Platform, true);

                case 'R':
                    return LoadPhantomTile("PhantomRed", TileCollision.Platform, false);

                case '&':
                    return LoadSwitch(x, y, "Switch", SwitchType.A);

                case 'm':
                    return LoadEnemyTile(x, y, "MonsterA");

                case 's':
                    return LoadEnemyTile(x, y, "Snake", EnemyType.Snake);

                case 'r':
                    return LoadEnemyTile(x, y, "Robot", EnemyType.Robot);

                case 'O':
                    return LoadEnemyTile(x, y, "Rock", EnemyType.Rock);

                case 'f':
                    return LoadEnemyTile(x, y, "Flames", EnemyType.Trap);

                case 'H':
                    return LoadEnemyTile(x, y, "Skeleton", EnemyType.Skeleton);

                case 'W':
                    // Uses integer half of the grid height. Bats below it get BatLow and the rest
                    // get BatHigh. For Height 15, rows 8 and below count as the lower half.
                    return LoadEnemyTile(x, y, "Bat", y > Height / 2 ? EnemyType.BatLow: EnemyType.BatHigh);

                default:
                    // Any character not listed above stops loading, and the message gives its grid
                    // coordinates.
                    throw new NotSupportedException(String.Format("Unsupported tile type character '{0}' at position {1}, {2}.", tileType, x, y));
            }

        }
        
        /// <summary>
        /// Creates a new tile. The other tile loading methods typically chain to this method.
        /// </summary>
        private Tile LoadTile(string name, TileCollision collision)
        {
            // Texture comes from the Tiles folder of this level's ContentManager.
            return new Tile(Content.Load<Texture2D>("Tiles/" + name), collision);
        }


        private Tile LoadSwitch(int x, int y, string name, SwitchType t)
        {
            // The switch stands on the bottom centre of its cell; the cell itself stays passable
            // and empty.
            Vector2 pos = GetBounds(x, y).GetBottomCenter();

            switchs.Add(new Switch(pos, this, t));

            return new Tile(null, TileCollision.Passable);

        }
        /// <summary>
        /// Creates a new tile. The other tile loading methods typically chain to this method.
        /// </summary>
        private Tile LoadTile(string name, TileCollision collision, TileType t, int variationCount)
        {
            // random.Next(variationCount) gives 0 to variationCount - 1, so a count of 1 always
            // loads the name with 0 appended, for example Disappearing0.
            int index = random.Next(variationCount);
            return new Tile(Content.Load<Texture2D>("Tiles/" + name + index), collision, t);
        }

        private Tile LoadLethalTile(string name, TileCollision collision)
        {
            // Collision stays Impassable, and the Lethal type is assigned after construction
            // through an object initializer.
            return new Tile(Content.Load<Texture2D>("Tiles/" + name), collision){type = TileType.Lethal };
        }

        private Tile LoadPhantomTile(string name, TileCollision collision, bool SwitchOn)
        {
            // The bool is the phantom's starting state: blue tiles get true and red tiles get
            // false. UpdateSwitchs flips every phantom tile together.
            return new Tile(Content.Load<Texture2D>("Tiles/" + name), collision, TileType.Phantom, SwitchOn);
        }

        private Tile LoadMovableTile(string name, TileCollision collision, TileType t, Vector2 initPos, Vector2 dir, int variationCount)
        {
            int index = random.Next(variationCount);
            // Stores the cell's pixel position and a direction for Tile to move from; the texture
            // variant is picked the same way as in LoadTile.
            return new Tile(Content.Load<Texture2D>("Tiles/" + name + index), collision, t, initPos, dir);
        }

        /// <summary>
        /// Creates a new tile with a random appearance.
        /// </summary> 
        /// The base name of the tile, Cosmetic variation is picked if variationCount > 1
        /// base name + variationCount
        private Tile LoadVarietyTile(string baseName, int variationCount, TileCollision collision)
        {
            // For example, "BlockA" with 6 variations loads one of BlockA0 to BlockA5.
            int index = random.Next(variationCount);
            return LoadTile(baseName + index, collision);
        }


        /// <summary>
        /// Instantiates the player, sets the starting position.
        /// </summary>
        private Tile LoadStartTile(int x, int y)
        {
            // A second '*' in the grid throws.
            if (Player != null)
            {
                throw new NotSupportedException("A level may only have one starting point.");
            }

            // Saved so that StartNewLife can put the player back at this point.
            start = GetBounds(x, y).GetBottomCenter();
            player = new Player(this, start);
            // Copies the level's life count into the new player at load time.
            player.NbLives = nbLives;

            return new Tile(null, TileCollision.Passable);
        }


        /// <summary>
        /// Remembers the location of the exit.
        /// </summary>
        private Tile LoadExitTile(int x, int y)
        {
            // A second 'X' in the grid throws.
            if (exit != InvalidPosition)
            {
                throw new NotSupportedException("A level may only have one exit.");
            }

            // Update tests this cell centre with Contains against the player's bounds, while the
            // Exit object itself stands on the cell's bottom centre.
            exit = GetBounds(x, y).Center;
            sortie = new Exit(this, GetBounds(x, y).GetBottomCenter());
            return new Tile(null, TileCollision.Passable);
        }


        /// <summary>
        /// Converts the Bomb description in the Bomb list into a bomb
        /// instance
        /// </summary>
        private Tile LoadBombTile(int x, int y, int index)
        {
            Vector2 pos;
            pos = Vector2.Zero;
            // Positioned 32 pixels right of the cell's left edge and on the cell's bottom edge.
            pos.X = GetBounds(x, y).X + 32;
            pos.Y = GetBounds(x, y).Y + Tile.Height;
            // The char code minus 49 turns '1' into 0 and '9' into 8. The matching line of the
            // bomb file must exist, or the list index is out of range.
            bombs.Add(new Bomb(bombParameters[index - 49]));
            bombs[bombs.Count - 1].SetPositions(pos);
            return new Tile(null, TileCollision.Passable);
        }

        /// <summary>
        /// Creates a generic enemy
        /// </summary>
        private Tile LoadEnemyTile(int x, int y, string spriteSet)
        {
            // Enemies stand on the bottom centre of their cell.
            Vector2 position = GetBounds(x, y).GetBottomCenter();
            enemies.Add(new Enemy(this, position, spriteSet));
            return new Tile(null, TileCollision.Passable);
        }

        /// <summary>
        /// Creates enemies witch specific behavior: snake, rock, skeleton, etc.
        /// </summary>
        private Tile LoadEnemyTile(int x, int y, string spriteSet, EnemyType type)
        {
            Vector2 position = GetBounds(x, y).GetBottomCenter();

            enemies.Add(new Enemy(this, position, spriteSet, type));

            return new Tile(null, TileCollision.Passable);
        }

        /// <summary>
        /// instantiates a new life object
        /// </summary>
        private Tile LoadLifeTile(int x, int y)
        {
            String spriteSet = "Life"; // gem = life
            int bounces = 8; // gem = PointValue
            Point center = GetBounds(x, y).Center;

            // Lives float at the centre of their cell.
            lives.Add(new Life(this, new Vector2(center.X, center.Y), spriteSet, bounces));

            return new Tile(null, TileCollision.Passable);
        }

        /// <summary>
        /// instantiates a new knife object
        /// </summary>
        private Tile LoadKnifeTile(int x, int y)
        {
            String spriteSet = "Knife";
            Point center = GetBounds(x, y).Center;

            // Every level loads its knives here, but UpdateKnives and Draw only use them on levels
            // that have a knife slot.
            knives.Add(new Knife(this, new Vector2(center.X, center.Y), spriteSet));

            return new Tile(null, TileCollision.Passable);
        }

        /// <summary>
        /// Instantiates a gem and put it in the level.
        /// </summary>
        private Tile LoadGemTile(int x, int y, int points)
        {
            Point position;
            string spriteSet;
            int bounces;

            // Any value other than 100 or 1000 falls into the default case, so the 10-point coin
            // is the default. Treasure stands on the cell's bottom centre, while coins and
            // diamonds float at its centre.
            switch (points)
            {
                default: spriteSet = "Coin"; bounces = 21;
                    position = GetBounds(x, y).Center;
                    break;
                case 100: spriteSet = "Diamond"; bounces = 8;
                    position = GetBounds(x, y).Center;
                    break;
                case 1000: spriteSet = "Treasure"; bounces = 12;
                    position.X = (int)GetBounds(x, y).GetBottomCenter().X;
                    position.Y = (int)GetBounds(x, y).GetBottomCenter().Y;
                    break;
            }

            // Counted at load time, so TotalMoney holds the full amount available in the level
            // whether or not it is collected.
            TotalMoney += points;
            gems.Add(new Gem(this, new Vector2(position.X, position.Y), spriteSet, points, bounces));
            return new Tile(null, TileCollision.Passable);
        }

        #endregion

        /// <summary>
        /// Unloads every asset loaded through this level's ContentManager.
        /// </summary>
        public void Dispose()
        {
            Content.Unload();
        }

        /// <summary>
        /// Loaded in the constructor, not by field initializers, because loading needs the
        /// ContentManager.
        /// </summary>
        SoundEffect exitReachedSound;
        SoundEffect noNoNoSound;
        SoundEffect fallingSound;
        SoundEffect stalagSound;

        /// <summary>
        /// Gets the collision mode of the tile at a particular location.
        /// </summary>
        public TileCollision GetCollision(int x, int y)
        {
            // Prevent escaping past the level ends.
            if (x < 0 || x >= Width)
                return TileCollision.Impassable;

            // Allow jumping past the level top and falling through the bottom.
            if (y < 0 || y >= Height)
                return TileCollision.Passable;

            // Inside the grid, the stored tile's own collision mode applies.
            return tiles[x, y].Collision;
        }

        public Tile GetTiles(int x, int y)
        {
            // Out-of-range cells return a new empty passable tile on every call, so changes made
            // to it never reach the grid.
            if (x < 0 || x >= Width || y < 0 || y >= Height)
                return new Tile(null, TileCollision.Passable);

            return tiles[x, y];
        }

        public void SetPlayerOnBreakable(int x, int y)
        {
            // No bounds check here, so x and y must lie inside the grid.
            tiles[x, y].PlayerOnBreakable = true;
        }

        public void SetEmptyTiles(int x, int y)
        {
            // Replaces the cell with an empty passable tile; DrawTiles then skips it because it
            // has no texture.
            tiles[x, y] = new Tile(null, TileCollision.Passable);
        }

        public void DropDownTile(int x, int y, bool stalag)
        {
            // Starts a TILE_BREAK particle generator offset 32 pixels right and 24 pixels down
            // from the cell's top-left corner, then marks the tile as dropping. A stalactite plays
            // a different sound from other falling tiles.
            var gen = SimpleSeriesPlateformer.LowLevel.CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.TILE_BREAK);
            gen.Ark_GenSetCoordXY(x * Tile.Width + 32, y * Tile.Height + 24);
            tiles[x, y].Dropping = true;
            if (stalag)
            {
                stalagSound.Play(0.15f, 0.0f, 0.0f);
            }
            else
            {
                fallingSound.Play(0.15f, 0.0f, 0.0f);
            }
        }

        public Rectangle GetBounds(int x, int y)
        {
            // Converts a grid cell to its pixel rectangle; cell (3, 2) starts at (3 * Tile.Width,
            // 2 * Tile.Height).
            return new Rectangle(x * Tile.Width, y * Tile.Height, Tile.Width, Tile.Height);
        }

        public Rectangle GetMovableBounds(int x, int y)
        {
            // Uses the tile's current pixel position rather than its cell, for tiles that move
            // away from their grid slot.
            return new Rectangle((int)tiles[x, y].CurrentPos.X, (int)tiles[x, y].CurrentPos.Y, Tile.Width, Tile.Height);
        }

        public int Width
        {
            // Both dimensions come from the tiles array, so they are only valid after LoadTiles
            // has allocated it.
            get { return tiles.GetLength(0); }
        }

        public int Height
        {
            get { return tiles.GetLength(1); }
        }

        #region Update

        public void Update(GameTime gameTime, PlayerIndex idx)
        {
            // When the player is dead or time is up, only player physics runs, and it is skipped
            // entirely once a bomb has exploded. Nothing else updates in that state.
            if (!Player.IsAlive || TimeRemaining == TimeSpan.Zero)
            {
                if(!bombExploded)
                    Player.ApplyPhysics(gameTime);
            }
            else if (ReachedExit)
            {
                // After the exit is reached, the clock drains quickly. A 1/60-second frame gives
                // round(1.67) = 2 seconds removed. The cap is the remaining time rounded up: with
                // 0.4 s left it is 1, the clock reaches -0.6, and the clamp below sets it to zero.
                var seconds = (int)System.Math.Round(gameTime.ElapsedGameTime.TotalSeconds * 100);
                seconds = System.Math.Min(seconds, (int)System.Math.Ceiling(TimeRemaining.TotalSeconds));
                timeRemaining -= TimeSpan.FromSeconds(seconds);
            }
            else if (!GamePaused){
                // Normal play updates in a fixed order. Pickups and bombs are resolved before the
                // fall check and the enemies, and the exit test comes last.
                Player.Update(gameTime,idx);
                foreach (Deco deco in decoration)
                {
                    deco.Update(gameTime);
                }
                sortie.Update(gameTime);

                UpdateGems(gameTime);
                UpdateLives(gameTime);
                UpdateKnives(gameTime);
                UpdateBombs(gameTime);
                UpdateSwitchs(gameTime);
                UpdateTiles(gameTime);

                // Falling off the bottom of the level kills the player.
                var bounds = Player.BoundingRectangle;
                // Dying requires the player's top edge to pass the bottom of the grid, so the
                // whole body must have left the level.
                if (bounds.Top >= Height * Tile.Height)
                    OnPlayerKilled(false);

                UpdateEnemies(gameTime);

                // The player has reached the exit both they're alive and on the ground.
                if (Player.IsAlive && Player.IsOnGround)
                {
                    // The exit only counts once it is open, which UpdateBombs does when no bombs
                    // remain.
                    if (Player.BoundingRectangle.Contains(exit)  && sortie.Opened)
                    {
                        OnExitReached();
                    }
                }
            }

            // Clamp the time remaining at zero.
            if (timeRemaining < TimeSpan.Zero)
                timeRemaining = TimeSpan.Zero;
        }

        private void UpdateGems(GameTime gameTime)
        {
            // RemoveAt(i--) steps the index back, so the item that slides into slot i is not
            // skipped.
            for (int i = 0; i < gems.Count; ++i)
            {
                Gem gem = gems[i];

                gem.Update(gameTime);

                if (gem.BoundingCircle.Intersects(Player.BoundingRectangle))
                {
                    gems.RemoveAt(i--);
                    OnGemCollected(gem, Player);
                }
            }
        }

        private void UpdateLives(GameTime gameTime)
        {
            // Same removal pattern as UpdateGems; each pickup adds one to nbLives.
            for (int i = 0; i < lives.Count; ++i)
            {
                Life life = lives[i];

                life.Update(gameTime);

                if (life.BoundingCircle.Intersects(Player.BoundingRectangle))
                {
                    lives.RemoveAt(i--);
                    OnLifeCollected(life, Player);
                }
            }
        }

        private void UpdateKnives(GameTime gameTime)
        {
            int index = -1;

            // Only levels 5, 6, 8, 16 and 22 have a knife slot. On any other level, index stays -1
            // and knives are neither updated nor collected.
            switch (levelIndex)
            {
                case 5:
                    index = 0;
                    break;
                case 6:
                    index = 1;
                    break;
                case 8:
                    index = 2;
                    break;
                case 16:
                    index = 3;
                    break;
                case 22:
                    index = 4;
                    break;
            }
            if (index != -1 && !KnifeCollected[index])
            {
                for (int i = 0; i < knives.Count; ++i)
                {
                    Knife knife = knives[i];

                    knife.Update(gameTime);

                    if (knife.BoundingCircle.Intersects(Player.BoundingRectangle))
                    {
                        knives.RemoveAt(i--);
                        OnKnifeCollected(knife, Player);
                        // Marks the slot so that this level's knives stop updating and drawing.
                        KnifeCollected[index] = true;
                    }
                }
            }

        }

        private void UpdateBombs(GameTime gameTime)
        {
            for (int i = 0; i < bombs.Count; ++i)
            {
                Bomb bomb = bombs[i];

                bomb.Update(gameTime);

                // A bomb's countdown starts once the score reaches that bomb's breakVal; before
                // that it cannot be collected.
                if(Score >= bomb.BreakVal && !bomb.TimerStarted)
                {
                    bomb.StartTimer();
                }

                // Only a bomb whose timer has started can be picked up; it is removed and the
                // cached count text is refreshed.
                if (bomb.BoundingCircle.Intersects(Player.BoundingRectangle) && bomb.TimerStarted)
                {
                    bombs.RemoveAt(i--);
                    remainingBombsSTR = bombs.Count.ToString();
                    OnBombCollected(bomb, Player);
                    savedBombIndex = -1;
                }
                else if (bomb.BoundingCircle.Intersects(Player.BoundingRectangle) && !bomb.TimerStarted && !bombs[i].playerOnBomb )
                {

                    // Touching a bomb whose timer has not started plays the warning once and sets
                    // playerOnBomb, so the sound does not repeat every frame.
                    bombs[i].playerOnBomb = true;
                    noNoNoSound.Play(0.5f, 0.0f, 0.0f);
                }
                else if (!bomb.BoundingCircle.Intersects(Player.BoundingRectangle) && (Player.Position - bomb.Position).LengthSquared() > 10000f)
                {
                    // The flag clears only when the player is off the bomb and more than 100
                    // pixels from it (squared distance 10000), so each new approach warns again.
                    bombs[i].playerOnBomb = false;
                }

                // A timer at or below zero kills the player and records the explosion. Otherwise,
                // a started timer plays the running animation at 15 or below and the idle
                // animation above it, and an unstarted bomb plays its stopped animation.
                if (bomb.Timer <= 0.0f)
                {
                    OnPlayerKilled(true);
                    bombExploded = true;
                    Player.StopAnim();
                    bombExplodedPos = bomb.Position;
                }else if(bomb.Timer <= 15.0f && bomb.TimerStarted)
                    bomb.PlayRun();
                else if(bomb.TimerStarted)
                    bomb.PlayIdle();
                else if(!bomb.TimerStarted)
                    bomb.PlayStop();
            }

            // With the list empty, the exit opens. A level with no bombs therefore opens it on the
            // first frame of play.
            if(bombs.Count == 0 && !sortie.Opened){
                sortie.Open();
            }
        }

        private void UpdateSwitchs(GameTime gameTime)
        {
            // A switch acts only on the frame the player first touches it; IsOnSwitch stays true
            // until the player leaves.
            for (int i = 0; i < switchs.Count; i++)
            {
                Switch swi = switchs[i];
                swi.Update(gameTime);
                if (swi.BoundingRectangle.Intersects(Player.BoundingRectangle))
                {
                    // While the player is still standing on a switch that has already fired, the
                    // loop stops here, so switches later in the list are not checked this frame.
                    if (swi.IsOnSwitch)
                        break;
                    // Every switch flips its displayed state, and every phantom tile in the grid
                    // toggles, whichever switch was pressed.
                    swi.IsOnSwitch = true;
                    foreach (Switch s in switchs)
                        s.InvertState();
                    for (int y = 0; y < Height; ++y)
                        for (int x = 0; x < Width; ++x)
                        {
                            if (tiles[x, y].type == TileType.Phantom)
                            {
                                tiles[x, y].TurnOnOff();
                            }
                        }
                    break;  // car sinon on peut actioner les switch plusieurs fois
                }
                else if (swi.IsOnSwitch) // A la sortie du switch
                {
                    // Leaving the switch re-arms it for the next touch.
                    swi.IsOnSwitch = false;
                }
            }
        }

        private void UpdateTiles(GameTime gameTime)
        {
            // Only stalactite, movable, disappearing and breakable tiles need a per-frame update;
            // all other tiles are static.
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    if(tiles[x, y].type == TileType.Stalactite)
                    {
                        tiles[x, y].Update(gameTime);
                    }else if(tiles[x,y].type == TileType.Movable)
                    {
                        tiles[x, y].Update(gameTime);
                    }else if(tiles[x,y].type == TileType.Disappearing)
                    {
                        tiles[x, y].Update(gameTime);
                    }else if(tiles[x,y].type == TileType.Breakable)
                    {
                        tiles[x, y].Update(gameTime);
                    }
                }
            }
        }

        private void UpdateEnemies(GameTime gameTime)
        {
            for (int i = 0; i < enemies.Count; ++i)
            {
                Enemy enemy = enemies[i];

                // Each live player projectile is tested against this enemy before the enemy
                // updates.
                for (int j = 0; j < player.proj.Count; j++)
                {
                    if (player.proj[j].Alive)
                    {
                        if (player.proj[j].BoundingRectangle.Intersects(enemy.BoundingRectangle))
                        {
                            // A projectile kills any enemy type other than Player, Robot, Rock and
                            // Trap. Robots and rocks absorb it and play its death animation, and
                            // it passes through the remaining types while staying alive.
                            if(enemy.Type != EnemyType.Player && enemy.Type != EnemyType.Robot && enemy.Type != EnemyType.Rock && enemy.Type != EnemyType.Trap)
                            {
                                player.proj[j].Alive = false;
                                enemies[i].Kill();
                            }else if(enemy.Type == EnemyType.Robot || enemy.Type == EnemyType.Rock)
                            {
                                player.proj[j].PlayDeath();
                                player.proj[j].Alive = false;
                            }
                        }
                    }
                }
                enemy.Update(gameTime);
                
                if (enemy.IsAlive)
                {
                    if (enemy.Type == EnemyType.Skeleton || enemy.Type == EnemyType.Robot)
                    {
                        if (enemy.Type == EnemyType.Robot)
                        {
                            float sqrDist = (Player.Position - enemy.Position).LengthSquared();
                            // 360000 is 600 squared, so robot music plays only while the player is
                            // within 600 pixels.
                            if(sqrDist < 360000)
                            {
                                Vector2 dir = Player.Position - enemy.Position;
                                dir.Normalize();
                                // Passes the x component of the normalized direction from robot to
                                // player, a value between -1 and 1.
                                enemy.PlayRobotMusic(dir.X);
                            }else
                            {
                                enemy.StopRobotMusic();
                            }
                        }
                        // Skeleton and robot projectiles kill the player on contact while alive.
                        // They are ended once they drop below the grid, leave either side, or run
                        // out of lifetime.
                        for (int j = 0; j < enemies[i].Projectiles.Count; j++)
                        {
                            if (enemies[i].Projectiles[j].BoundingRectangle.Intersects(Player.BoundingRectangle) && enemies[i].Projectiles[j].Alive)
                                OnPlayerKilled(false);
                            if (enemies[i].Projectiles[j].BoundingRectangle.Top >= Height * Tile.Height || enemies[i].Projectiles[j].BoundingRectangle.Right <= 0 || enemies[i].Projectiles[j].BoundingRectangle.Left >= Width * Tile.Width || enemies[i].Projectiles[j].Lifetime < 0)
                            {
                                if(enemies[i].Projectiles[j].Alive)
                                {
                                    enemies[i].Projectiles[j].KillGens();
                                    enemies[i].Projectiles[j].SetDead();
                                }
                            }
                        }
                    }
                    if (enemy.BoundingRectangle.Intersects(Player.BoundingRectangle))
                    {
                        if (enemy.Type != EnemyType.Trap)
                            OnPlayerKilled(false);
                        else
                        {
                            // Traps kill only during the first half of their animation, using
                            // integer division. With 8 frames, frames 0 to 3 are lethal; with 7,
                            // frames 0 to 2.
                            if (enemy.Sprite.FrameIndex < enemy.Sprite.Animation.FrameCount / 2)
                                OnPlayerKilled(false);
                        }
                    }
                    if (enemy.BoundingRectangle.Top >= Height * Tile.Height || enemy.BoundingRectangle.Right <= 0 || enemy.BoundingRectangle.Left >= Width * Tile.Width)
                    {
                        // A rock that leaves the level respawns; other enemies that leave are left
                        // as they are.
                        if (enemy.Type == EnemyType.Rock)
                            enemy.Respawn();
                    }
                }
            }
        }

        private void OnGemCollected(Gem gem, Player collectedBy)
        {
            score += gem.PointValue;
            // ScoreSTR returns this cached text, so it has to be refreshed whenever score changes.
            scoreSTR = score.ToString();
            gem.OnCollected(collectedBy);
        }

        private void OnLifeCollected(Life life, Player collectedBy)
        {
            nbLives++;
            life.OnCollected(collectedBy);
        }

        private void OnKnifeCollected(Knife knife, Player collectedBy)
        {
            nbKnives++;
            knife.OnCollected(collectedBy);
        }
        private void OnBombCollected(Bomb bomb, Player collectedBy)
        {
            bomb.OnCollected(collectedBy);
        }

        private void OnPlayerKilled(bool killedByBomb)
        {
            // Both falling and enemy deaths pass false; only a bomb whose timer ran out passes
            // true.
            Player.OnKilled(killedByBomb);
        }

        private void OnExitReached()
        {
            Player.OnReachedExit();
            exitReachedSound.Play(0.5f,0.0f,0.0f);
            // Once set, Update switches to the time-draining branch and stops updating entities.
            reachedExit = true;
        }

        public void StartNewLife()
        {
            Player.Reset(start);
        }

        #endregion

        #region Draw

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch,Camera2D camera)
        {
            // Drawn back to front: background, exit, tiles, decorations, pickups, bombs, switches,
            // player, and enemies last.
            spriteBatch.Draw(layer,new Vector2(bgPosition.X,bgPosition.Y), Color.White);
            sortie.Draw(gameTime, spriteBatch);
            DrawTiles(spriteBatch, camera);

            foreach (Deco d in decoration)
            {

                d.Draw(gameTime, spriteBatch);

            }


            foreach (Gem gem in gems)
            {

                gem.Draw(gameTime, spriteBatch);

            }

            foreach (Life life in lives)
            {

                life.Draw(gameTime, spriteBatch);

            }

            // Same level-to-slot mapping as UpdateKnives, so knives disappear after pickup and do
            // not appear on levels without a slot.
            int index = -1;

            switch (levelIndex)
            {
                case 5:
                    index = 0;
                    break;
                case 6:
                    index = 1;
                    break;
                case 8:
                    index = 2;
                    break;
                case 16:
                    index = 3;
                    break;
                case 22:
                    index = 4;
                    break;
            }
            if (index != -1 && !KnifeCollected[index])
            {
                foreach (Knife knife in knives)
                {

                    knife.Draw(gameTime, spriteBatch);

                }
            }


            foreach (Bomb bomb in bombs)
            {
  
              bomb.Draw(gameTime, spriteBatch);

            }

            foreach(Switch swi in switchs)
            {
                swi.Draw(gameTime, spriteBatch);
            }
            Player.Draw(gameTime, spriteBatch);

            foreach(Enemy enm in enemies)
            {
                
                    enm.Draw(gameTime, spriteBatch);
                
            }
        }

        private void DrawTiles(SpriteBatch spriteBatch, Camera2D camera)
        {
            // For each tile position
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    // If there is a visible tile in that position
                    Texture2D texture = tiles[x, y].Texture;
                    // Cells with no texture, such as empty, entity and exit cells, draw nothing.
                    if (texture != null)
                    {
                        Vector2 position = new Vector2(x, y) * Tile.Size;
                        // The cell's top-left corner is taken through the camera transform. Tiles
                        // whose corner lands outside -100 to 1380 horizontally or -100 to 820
                        // vertically are skipped.
                        Vector2 visiblePosition = Vector2.Transform(position, camera.Transform);
                        if (visiblePosition.X < -100f || visiblePosition.X > 1380f || visiblePosition.Y < -100f || visiblePosition.Y > 820f)
                            continue;
                        switch (tiles[x, y].type)
                        {
                            case TileType.Movable:
                                // Moving tiles are drawn at their current pixel position, not at
                                // their grid cell.
                                spriteBatch.Draw(texture, tiles[x, y].CurrentPos, Color.White);
                                break;
                            case TileType.Breakable:
                            case TileType.Stalactite:
                                spriteBatch.Draw(texture, tiles[x, y].CurrentPos, Color.White);
                                break;
                            case TileType.Disappearing:
                                // Disappearing tiles stay at their cell and fade by their Alpha
                                // value.
                                spriteBatch.Draw(texture, position, new Color(Color.White.R, Color.White.G, Color.White.B,(byte)tiles[x, y].Alpha));
                                break;
                            case TileType.Phantom:
                                // The phantom texture holds two states side by side: the left half
                                // is drawn when On is true and the right half when it is false.
                                Rectangle TileRect = new Rectangle(0, 0, texture.Width/2, texture.Height);
                                if (!tiles[x, y].On)
                                    TileRect.X = texture.Width / 2;
                                spriteBatch.Draw(texture, position, TileRect, Color.White);
                                break;
                            default:
                                spriteBatch.Draw(texture, position, Color.White);
                                break;
                        }


                    }
                }
            }


        }

        #endregion
    }
}
