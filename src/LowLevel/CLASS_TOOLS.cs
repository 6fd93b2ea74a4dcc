using System;

/**
 * @ingroup LowLevel
 * @brief Classe de fonctions utilitaires
 * 
 * @warning Classe complement static
 */
namespace SimpleSeriesPlateformer.LowLevel
{
    static class CLASS_TOOLS
    {
        public static Random m_random;

        /**
         * @brief Active le flux de nombres aleatoires
         */
        public static void Ark_ToolsRandomInit()
        {
            // Must be called before anything reads m_random, which stays null until then.
            m_random = new Random();
        }

        /**
         * @brief Echange les octets d'une valeur int16
         * @param _value  valeur dont les octets doivent etres echanges
         * @return valeur echangee
         */
        public static Int16 Ark_ToolsConvertEndianInt16(Int16 _value)
        {
            // Byte swap done in int arithmetic: 0x1234 becomes 0x3412; the cast back to Int16
            // reinterprets the bits.
            return ((Int16)((((_value) & 0xff00) >> 8) + (((_value) & 0x00ff) << 8)));
        }

        /**
         * @brief Echange les octets d'une valeur uint16
         * @param _value  valeur dont les octets doivent etres echanges
         * @return valeur echangee
         */
        public static UInt16 Ark_ToolsConvertEndianUInt16(UInt16 _value)
        {
            return ((UInt16)((((_value) & 0xff00) >> 8) + (((_value) & 0x00ff) << 8)));
        }

        /**
         * @brief Echange les octets d'une valeur int32
         * @param _value  valeur dont les octets doivent etres echanges
         * @return valeur echangee
         */
        public static Int32 Ark_ToolsConvertEndianInt32(Int32 _value)
        {
            // The masks are long literals, so the sum is worked out in 64 bits before the cast
            // truncates it, which keeps the sign bit correct: 0x11223344 becomes 0x44332211.
            return ((Int32)((((_value) & 0xff000000L) >> 24) + (((_value) & 0x00ff0000L)>>8) + (((_value) & 0x0000ff00L) << 8) + (((_value) & 0x000000ffL) << 24)));
        }

        /**
         * @brief Echange les octets d'une valeur uint32
         * @param _value  valeur dont les octets doivent etres echanges
         * @return valeur echangee
         */
        public static UInt32 Ark_ToolsConvertEndianUInt32(UInt32 _value)
        {
            return (((_value) & 0xff000000) >> 24) + (((_value) & 0x00ff0000)>>8) + (((_value) & 0x0000ff00) << 8) + (((_value) & 0x000000ff) << 24);
        }

        /**
         * @brief Echange les octets d'une valeur float32
         * @param _value  valeur dont les octets doivent etres echanges
         * @return valeur echangee
         */
        public static float Ark_ToolsConvertEndianFloat32(float _value)
        {
            byte[] tmp = BitConverter.GetBytes(_value);
            byte tmp1 = tmp[0];
            tmp[0] = tmp[3];
            tmp[3] = tmp1;
            tmp1 = tmp[1];
            tmp[1] = tmp[2];
            tmp[2] = tmp1;
            return BitConverter.ToSingle(tmp, 0);

        }
    }
}
