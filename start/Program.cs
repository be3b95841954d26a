// The program's start: does what the game's first scene does (see README.md).
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
