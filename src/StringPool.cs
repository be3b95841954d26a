namespace SOLRETOR
{
    /// <summary>
    /// A pool of texts, such as log lines and messages, one of which is taken at random.
    /// </summary>
    public class StringPool : Pool<string>
    {

    }
}
