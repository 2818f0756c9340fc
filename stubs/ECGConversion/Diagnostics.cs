// Stand-in for the ECG toolkit's diagnostic statements.
namespace ECGConversion.ECGDiagnostic
{
    /// <summary>
    /// Gives the diagnostic statements of an ECG
    /// </summary>
    public interface IDiagnostics
    {
        /// <returns>0 when there are statements</returns>
        int getDiagnosticStatements(out Statements statements);
    }

    /// <summary>
    /// The interpretation of an ECG
    /// </summary>
    public class Statements
    {
        public string[] statement;

        /// <summary>
        /// Whether a physician confirmed the statements
        /// </summary>
        public bool confirmed;

        /// <summary>
        /// Whether a physician interpreted the ECG
        /// </summary>
        public bool interpreted;
    }
}
