namespace SimpleSeriesPlateformer
{
    static class Program
    {
        /// <summary>
        /// Le point d'entrée principal de l'application.
        /// </summary>
        static void Main(string[] args)
        {
            // The using block disposes the game and its content once Run returns after the window
            // closes.
            using (PlatformerGame game = new PlatformerGame())
            {
                game.Run();
            }
        }
    }
}
