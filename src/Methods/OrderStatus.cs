namespace api.Methods;

/// <summary>
/// State of a web order; new orders are saved with 0.
/// </summary>
public enum OrderStatus
{
    NewOrder = 0,
    UnderReview = 1,
    Rejected = 2
}
