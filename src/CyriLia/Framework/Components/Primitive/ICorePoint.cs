namespace CyriLia.Framework.Components.Primitive
{
    /// <summary>
    /// Representa um valor de ponto
    /// </summary>
    public interface ICorePoint
    {
        /// <summary>
        /// X and Y are integers. With Percentage set, they hold percentage values rather than
        /// positions.
        /// </summary>
        int X { get; set; }
        int Y { get; set; }
       
        /// <summary>
        /// Determina que o valor do ponto não é uma posição no espaço mas sim um valor em porcentagem
        /// </summary>
        bool Percentage { get; set; }
      
        /// <summary>
        /// Aplica um fator de escala
        /// </summary>
        /// <param name="scale">Escala</param>
        void ApplyScale(float scale);

        /// <summary>
        /// Compares two points. It is separate from object.Equals, so collections that rely on
        /// Equals do not use it.
        /// </summary>
        bool IsEqual(ICorePoint obj);
    }
}
