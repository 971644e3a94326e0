namespace Backend.Helpers
{
    /// <summary>
    /// Represents the configuration settings for the Qdrant service.
    /// </summary>
    public class QdrantSettings
    {
        /// <summary>
        /// Gets or sets the URL endpoint for the Qdrant service.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the API key used for authenticating requests to the Qdrant service.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the embedding model used for text-to-vector conversion.
        /// </summary>
        public string EmbeddingModel { get; set; }

        /// <summary>
        /// Gets or sets the name of the collection used within the Qdrant service.
        /// </summary>
        public string CollectionName { get; set; }
    }
}
