/*
 * Holds six string settings for a cleanup extension as plain auto-properties, with no defaults,
 * validation or other logic.
 */
namespace TelriNia.Xrm.Common.SolutionCleanup
{
    public class CleanUpExtensionConfig
    {
        public string powerPackName { get; set; }

        public string entityName { get; set; }

        public string entityIdField { get; set; }

        public string nameField { get; set; }

        public string valueField { get; set; }

        public string cleanupExtensionMessage { get; set; }

    }
}
