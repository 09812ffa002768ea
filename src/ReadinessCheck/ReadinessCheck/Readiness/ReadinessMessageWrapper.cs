/*
 * Pairs one text fragment with an underline flag; ToString returns only the text, which
 * string.Join relies on.
 */
namespace ReadinessCheck.Readiness
{
    public class ReadinessMessageWrapper
    {
        public string message { get; set; }
        public bool isUnderlined { get; set; }

        public override string ToString()
        {
            return message;
        }
    }
}
