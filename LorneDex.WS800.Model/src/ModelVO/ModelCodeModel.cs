namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// A card's model code byte as the card stores it.
    /// </summary>
    public class ModelCodeModel
    {
        public byte Data { get; set; }
    }
}
