/*
 * Holds a model id and API key as settable strings.
 */
namespace Backend.Helpers;

public class OllamaSetting
{
    public string ModelId { get; set; }
    public string ApiKey { get; set; }
}
