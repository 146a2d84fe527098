/*
 * Runs a caller's work inside one Revit TransactionGroup on the document that is active when the
 * helper is built. On success the group is assimilated; on failure it is logged, rolled back and
 * the exception rethrown.
 */
using Autodesk.Revit.DB;
using FENLARIA.SL;

namespace FENLARIA.DL.RevitAccess.Helpers;

public class TransactionHelper
{
    /// <summary>
    /// Both methods dispose this group, so each instance serves a single call.
    /// </summary>
    private readonly TransactionGroup _transactionGroup;

    public TransactionHelper()
    {
        Document doc = HostApp.GetSrv<IRevitDataProvider>().ActiveDocument;
        _transactionGroup=new TransactionGroup(doc);
    }

    public void UsingTransactionGroup(string transactionGroupName, Action act)
    {
        using (_transactionGroup)
        {
            _transactionGroup.Start(transactionGroupName);
            try
            {
                act();
                
                // Merges the transactions committed inside the group into one.
                _transactionGroup.Assimilate();
            }
            catch (Exception exception)
            {
                LogSrv.Instance.Error($"Ошибка обработки транзакционной группы: {exception.Message}");
                // Undoes every transaction committed within the group before the exception
                // propagates.
                _transactionGroup.RollBack();
                throw;
            }
        }
    }
    
    public async Task UsingTransactionGroupAsync(string transactionGroupName, Func<Task> act)
    {
        _transactionGroup.Start(transactionGroupName);
        try
        {
            await act();
                
            _transactionGroup.Assimilate();
        }
        catch (Exception exception)
        {
            LogSrv.Instance.Error($"Ошибка обработки транзакционной группы{exception.Message}");
            _transactionGroup.RollBack();
            throw;
        }
        finally
        {
            // Runs on success and failure alike, ending this instance's use.
            _transactionGroup.Dispose();
        }
    }
}
