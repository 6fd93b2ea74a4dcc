/*
 * Shared enumerations for the game: facing direction, switch kinds and states, tile behaviours
 * tested by the player's collision code, enemy kinds, screen states and particle effect indices.
 * EnemyType includes a Player entry, which the player passes when creating its own projectiles.
 */
using Microsoft.Xna.Framework;

namespace SimpleSeriesPlateformer
{
    /// <summary>
    /// Left and Right carry -1 and 1, so a direction can serve as a sign.
    /// </summary>
    enum FaceDirection
    {
        Left = -1,
        Right = 1,
        None = 0
    }
    enum SwitchType : int
    {
        A = 0, B = 1
    }

    enum SwitchState : int
    {
        Off = 0, On = 1
    }

    enum TileType
    {
        Regular = 0,
        Movable = 1,
        Breakable = 2,
        Lethal = 3,
        Disappearing = 4,
        Phantom = 5,
        Stalactite = 6
    }

    enum EnemyType
    {
        Crab = 0,
        Trap = 1,
        Snake = 2,
        Rock = 3,
        BatLow = 4,
        BatHigh = 5,
        Skeleton = 6,
        Robot = 7,
        Player = 8
    }

    enum GAME_STATE
    {
        MAIN_MENU = 0,
        GAME = 1,
        CREDITS = 2,
        CHALLENGES = 3,
        END_GAME = 4,
        END_UNLOCKED_CHALLENGE = 5,
        END_UNLOCKED_LASTLEVEL = 6,
        END_CHALLENGES = 7,
        PLAY_CHALLENGES = 8,
        LOGO_FENDEVIA = 9,
        INTRO_ADVENTURE = 10,
        LOADING = 11,
        LOADING_LEVEL = 12,
        PRESS_START = 13,
        RELOADING = 14
    }

    /// <summary>
    /// Values are indices cast to int for the particle system and are not sequential. TILE_BREAK
    /// and STALACTITE_FALL share 8, so they pass the same index.
    /// </summary>
    enum PARTICLE_LIST
    {
        SNAKE_WAKEUP = 14,
        BOMBSLOW_RUN = 1,
        BOMBFAST_RUN = 9,
        BOMB_COLLECT = 6,
        COIN_COLLECT = 0,
        DIAMOND_RUN = 16,
        DIAMOND_COLLECT = 18,
        TREASURE_RUN = 15,
        TREASURE_COLLECT = 13,
        PLAYER_DEATH = 4,
        PLAYER_WIN = 5,
        MISSILE_RUN = 26,
        MISSILE_DEATH = 27,
        BONES_RUN = 23,
        FLAMES_RUN = 7,
        LIVES_RUN = 20,
        LIVES_COLLECT = 21,
        DOOR_OPENED = 19,
        ROCKS_RUN = 29,
        KNIFE_DEATH = 32,
        ENEMY_DEATH = 33,
        TILE_BREAK = 8,
        PIG_DEATH = 12,
        STALACTITE_FALL = 8,
        BOMB_EXPLODE = 24,
        FLAMES = 28
    }
}
