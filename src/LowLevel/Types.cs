namespace SimpleSeriesPlateformer.LowLevel
{
    /// <summary>
    /// Définit les flags à reconnaître par les générateurs.
    /// </summary>
    internal enum FLG_GEN
    {

        /// <summary>
        /// Activation du générateur.
        /// </summary>
        ACTIVE = 0x00000004, // définition d'un flag d'activation 0000 0000  0000 0000  0000 0000  0000 0100

        /// <summary>
        /// L'objet recevant ce flag sera tué.
        /// </summary>
        TOKILL = 0x00000008, //définition d'un flag destructeur   0000 0000  0000 0000  0000 0000  0000 1000

        /// <summary>
        ///  Cet objet suit le générateur.
        /// </summary>
        GENREF = 0x00000010,

        /// <summary>
        /// Cet objet est orienté dans son sens de déplacement.
        /// </summary>
        ORIENT = 0x00000800,

        /// <summary>
        /// Cet objet est orienté dans son sens initial.
        /// </summary>
        ORIENTSTART = 0x00001000,

        /// <summary>
        /// Type de suivi
        /// </summary>
        HOMING = 0x000F0000,

        /// <summary>
        /// Cet objet suit la cible avec une trajectoire directe.
        /// </summary>
        HOMI_T = 0x00010000, // Trajectoire type

        /// <summary>
        /// Objet avec accéleration linéaire toution vitesse avec un vecteur 0.
        /// </summary>
        ACC_LIN = 0x00100000,

        /// <summary>
        /// Cet objet est commandé par le générateur qui est séquentiel.
        /// </summary>
        SEQSENS = 0x00400000,

        /// <summary>
        /// L'objet est rendu additif.
        /// </summary>
        ADDITIVE = 0x00800000, // Additif 0000 0000  1000 0000  0000 0000  0000 0000

        /// <summary>
        /// Single-bit flags (ACTIVE, TOKILL, ADDITIVE...) are combined with |. HOMING is a four-bit
        /// mask that contains HOMI_T.
        /// </summary>
        RECONCE = 0x02000000, // 0000 0010  0000 0000  0000 0000  0000 0000 flag Entity a reconstruire.
    }

    internal enum FLG_SPR
    {
        /// <summary>
        /// FLIPH and FLIPV may be set together (0x300) to flip both ways.
        /// </summary>
        FLIPH = 0x00000100, // inversions par symetrie
        FLIPV = 0x00000200,
        AUTOPLAY = 0x00040000, //0000 0100 0000 0000 0000 0000
    }

    /// <summary>
    ///  masques pour indiquer les paramètres aléatoires lors de la création d'un générateur
    /// </summary>
    internal enum MSK_RANDOM
    {
        /// <summary>
        /// One bit per parameter to randomize. For example, COORDX | COORDY (0x06) randomizes both
        /// coordinates.
        /// </summary>
        LIFE = 0x00000001, // vie
        COORDX = 0x00000002, // x
        COORDY = 0x00000004, // y
        ANGLE = 0x00000008, // angle


        SPEED = 0x00000010,

        SCALE = 0x00000020, // homothetie
        ALPHA = 0x00000040, // transparence
        FRAME = 0x00000080 // index de sprite
    }

    /// <summary>
    /// Types de tags affectés aux masques de récursivité.
    /// </summary>
    internal enum MSK_RECURS
    {
        /// <summary>
        /// Eight single bits, 0x01 to 0x80, so a full set fits in one byte.
        /// </summary>
        GEN = 0x00000001,
        COORD = 0x00000002,
        ANGLE = 0x00000004,
        SCALE = 0x00000008,
        ALPHA = 0x00000010,
        FLAG = 0x00000020,
        SPEED = 0x00000040,
        FRAME = 0x00000080
    }
}
