namespace ScanSystemBuilder.Dto
{
    /// <summary>
    /// Masked rectangle in camera pixels
    /// </summary>
    public record MaskRect(int Left, int Top, int Width, int Height);
}
