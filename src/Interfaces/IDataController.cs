/*
 * Operations a data controller exposes: add, delete, select by id, reload, search and limited
 * loading.
 */
namespace Controllers.Interfaces
{
    public interface IDataController
    {
        void AddData();
        void DeleteData();
        void SelectData(decimal id);
        void ReloadData();
        int GetData(string text, int dataLimit);
        bool SearchText(string text);
    }
}
