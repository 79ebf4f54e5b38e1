namespace CyriLia.Framework.Components.Primitive
{
    /// <summary>
    /// Representa uma área do plano  
    /// </summary>
    public interface ICoreRect
    {       
        /// <summary>
        /// All four edges are integers, so any scaling rounds or truncates to whole units.
        /// </summary>
        int X { get; set; }
       
        int Y { get; set; }
       
        int Width { get; set; }
       
        int Height { get; set; }

        /// <summary>
        /// Determina se o fator de escala de pixeis(DPI) deve ser levado em consideração para ajustar o tamanho atual de nativeObject do Rect
        /// </summary>
        bool AdjustDpi { get; set; }

        /// <summary>
        /// Aplica um fator de escala para os valores
        /// </summary>
        /// <param name="scale">Fator de escala</param>
        void ApplyScale(float scale);
    }
}
