namespace Backend.Helpers
{
    /// <summary>
    /// Represents the configuration settings for the Gemini service, including the
    /// model identifier and API key required for Gemini API calls.
    /// </summary>
    public class GeminiSettings
    {
        /// <summary>
        /// Gets or sets the identifier of the Gemini model used for chat completions.
        /// </summary>
        public string ModelId { get; set; }

        /// <summary>
        /// Gets or sets the API key used to authenticate requests against the Gemini API.
        /// </summary>
        public string ApiKey { get; set; }
    }
}
