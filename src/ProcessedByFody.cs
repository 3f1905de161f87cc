/// <summary>
/// Records two version strings as internal string constants.
/// </summary>
class ProcessedByFody
{
    internal const string FodyVersion = "2.0.0";
    internal const string Costura = "1.6.2.0";
}
