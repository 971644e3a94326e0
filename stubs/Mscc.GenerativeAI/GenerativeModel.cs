// Stand-in for the NuGet package Mscc.GenerativeAI, which is not served here.
// The Gemini service cannot be reached from here: the model answers with text made from the prompt.
using System.Runtime.CompilerServices;

namespace Mscc.GenerativeAI
{
    public class GenerateContentResponse
    {
        public GenerateContentResponse(string text) => Text = text;

        public string Text { get; }
    }

    public class GenerativeModel
    {
        private const int EchoLength = 200;

        public GenerativeModel(string model = "gemini") => Model = model;

        public string Model { get; }

        private string Answer(string prompt)
        {
            prompt ??= string.Empty;
            return $"[stand-in model {Model}] " + (prompt.Length > EchoLength ? prompt[..EchoLength] + "..." : prompt);
        }

        public Task<GenerateContentResponse> GenerateContent(string prompt) =>
            Task.FromResult(new GenerateContentResponse(Answer(prompt)));

        /// <summary>Streams the same answer in word-sized chunks.</summary>
        public async IAsyncEnumerable<GenerateContentResponse> GenerateContentStream(string prompt, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var words = Answer(prompt).Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Yield();
                yield return new GenerateContentResponse(i == 0 ? words[i] : " " + words[i]);
            }
        }
    }
}
