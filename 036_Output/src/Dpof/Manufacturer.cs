namespace Output.Dpof
{
    /// <summary>
    /// posible job manufacturers
    /// </summary>
    public enum Manufacturer
    {
        /// <summary>
        /// Noritsu
        /// </summary>
        Noritsu,

        /// <summary>
        /// Epson
        /// </summary>
        Epson
    }
}
