namespace api.Dtos.Auth
{
    /// <summary>
    /// Status 0 = registered, 1 = refused, 2 = server-side failure.
    /// </summary>
    public class RegisterResponseDto
    {
        public int Status { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
