/*
 * Pairs a name with a string value; both default to null and are unvalidated.
 */
namespace MisaLio.Client.Data
{
    public class TemplateParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
