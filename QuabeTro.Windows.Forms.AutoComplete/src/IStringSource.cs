/*
 * Indexed, countable string collection that can be loaded, saved, and have strings added or
 * removed.
 */
namespace QuabeTro.Windows.Forms.AutoComplete
{
    public interface IStringSource
    {
        void Load();
        void Save();
        void AddString(string s);
        void RemoveString(string s);
        int Count { get; }
        string this[int index] { get; }
    }
}
