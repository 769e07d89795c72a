namespace api.Models;

/// <summary>
/// Product image; IsPrimary marks the main image.
/// </summary>
public class Image
{
    public int ID { get; set; }
    public int ProductID { get; set; }
    public string Url { get; set; }
    public bool IsPrimary { get; set; } // Flag to mark the primary image
}
