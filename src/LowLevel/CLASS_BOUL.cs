namespace SimpleSeriesPlateformer.LowLevel
{
    /// <summary>
    /// Une boulette (particule) : sa copie du sprite du generateur, et ce qu'il lui faut pour
    /// bouger, vieillir et s'estomper. Les boulettes vivent dans le tableau du generateur modele.
    /// </summary>
    class CLASS_BOUL
    {
        // ATTRIBUTES ==================================================================
        //_______________________________________________________________________________
        public CLASS_SPR    m_boulSpr;          // sprite propre a la boulette
        public bool         m_boulActive;       // la boulette est en vie
        public int          m_boulLife;         // age en frames
        public int          m_boulLifeMax;      // duree de vie en frames
        public float        m_boulStartX;       // point de depart (limites d'ecran)
        public float        m_boulStartY;
        public float        m_boulVectX;        // direction unitaire
        public float        m_boulVectY;
        public float        m_boulSpeed;        // vitesse courante
        public float        m_boulSpeedMax;     // vitesse visee (ACC_LIN)
        public float        m_boulGravX;        // vitesse acquise par la gravite
        public float        m_boulGravY;
        public float        m_boulAngle;        // angle de depart en degres
        public float        m_boulScaleX;       // homothetie de base
        public float        m_boulScaleY;
        public float        m_boulAlpha;        // transparence de base (0..255)
        public int          m_boulRecInterNb;   // recursions intermediaires deja lancees
        public CLASS_SPR    m_boulTarget;       // cible (HOMING)

        //_____________________________________________________________________________//
        public CLASS_BOUL(CLASS_SPR _spr)
        {
            m_boulSpr = new CLASS_SPR(_spr);
            m_boulActive = false;
        }
    }
}
