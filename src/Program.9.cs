namespace evvetra
{
    internal partial class Program
    {
    }
}
