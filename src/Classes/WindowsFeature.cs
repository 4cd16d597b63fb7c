namespace Garranix.Classes
{
    /// <summary>
    /// A Windows feature's name and state as DISM reports them.
    /// </summary>
    public class WindowsFeature
    {
        public WindowsFeature(string sName, string sState)
        {
            Name = sName;
            State = sState;
        }

        public string Name { get; }

        public string State { get; }

        public override string ToString()
        {
            return Name + " | " + State;
        }
    }
}
