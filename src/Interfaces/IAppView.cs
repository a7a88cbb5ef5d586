/*
 * Common contract each module view offers the shell: naming, list building, search text, dialog
 * mode, selection and loading a record.
 */
using System;

namespace Controllers.Interfaces
{
    public interface IAppView
    {
        string GetViewName();
        void SetAppController(AppController controller);
        void RefreshData(bool all = false);
        void BuildList();
        void SaveChanges();
        void SetDialogMode(bool mode);
        decimal GetSelectedID();
        string GetSelectedText();
        void SetSearchText(string text);
        void SelectSerchText();
        void LoadToView(Object data);
    }
}
