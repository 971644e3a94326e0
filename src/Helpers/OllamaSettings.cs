/*
 * Holds the Ollama server Url and the chat and embedding model names.
 */
using OllamaSharp.Models;

namespace Backend.Helpers
{
    public class OllamaSettings
    {
        public string Url { get; set; }
        public string ChatModel { get; set; }
        public string EmbeddingModel { get; set; }
    }
}
