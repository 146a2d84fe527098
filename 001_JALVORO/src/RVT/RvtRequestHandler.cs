/*
 * External event handler that Revit calls through Execute to run one pending request against the
 * UIApplication. Execute first checks Protect.CheckSM, then reads the action id with
 * Request.Take(). It logs the id and dispatches to the matching RvtReqestCmds.Instance command,
 * passing along both uiapp and the handler itself. ReqestResult raises PropertyChanged whenever a
 * new result list is assigned. Every exception inside Execute, including the one thrown for an
 * unknown action id, is caught and logged rather than passed back to Revit.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace RENTERIX.RVT
{
    /// <summary>
    /// 请求处理类
    /// </summary>
    public class RvtRequestHandler : IExternalEventHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// Read-only property over one RvtRequestAction created with the handler and not replaced
        /// anywhere in this class, so callers and Execute share the same instance.
        /// </summary>
        public RvtRequestAction Request
        {
            get => _RequestAction;
        }
        private RvtRequestAction _RequestAction = new RvtRequestAction();
        /// <summary>
        /// 执行完成后的返回结果
        /// </summary>
        public List<Object> ReqestResult
        {
            get => _ReqestResult;
            // Only replacing the whole list notifies listeners; adding items to the existing list
            // raises no PropertyChanged.
            set
            {
                _ReqestResult = value;
                OnPropertyChanged(); // 通知属性改变
            }
        }
        private List<Object> _ReqestResult = new List<Object>();

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setter above raises the
        /// event for "ReqestResult".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        public void Execute(UIApplication uiapp)
        {
            try
            {
                // When the check fails, the client gets a message and Request.Take() is not called
                // on this run.
                if (!Protect.CheckSM())
                {
                    MsgHelper.SendClientMsg("Permission verification failed! Please check the user password!");
                    return;
                }
                var actionType = Request.Take();
                // NONE runs TestCmd and TEST runs PingCommand; every case logs the action at info
                // level before calling its command.
                switch (actionType)
                {
                    case RvtRequestActionId.NONE:
                        {
                            HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().INF($"Execute:{actionType}");
                            RvtReqestCmds.Instance.TestCmd(uiapp, this);
                            break;
                        }
                    case RvtRequestActionId.TEST:
                        {
                            HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().INF($"Execute:{actionType}");
                            RvtReqestCmds.Instance.PingCommand(uiapp, this);
                            break;
                        }
                    case RvtRequestActionId.GET_RVT_SELECTED_ITEMS_PROPS:
                        {
                            HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().INF($"Execute:{actionType}");
                            RvtReqestCmds.Instance.GetModelPropsCommand(uiapp, this);
                            break;
                        }
                    case RvtRequestActionId.UPDATE_CAT_DATA:
                        {
                            HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().INF($"Execute:{actionType}");
                            RvtReqestCmds.Instance.UpdateCatDataCommand(uiapp, this);
                            break;
                        }
                    case RvtRequestActionId.UNLINK_CAT_DATA:
                        {
                            HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().INF($"Execute:{actionType}");
                            RvtReqestCmds.Instance.UnLinkCatDataCommand(uiapp, this);
                            break;
                        }
                    case RvtRequestActionId.ADD_CATALOG_DATA_BY_ID:
                        {
                            HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().INF($"Execute:{actionType}");
                            RvtReqestCmds.Instance.AddCatalogDataById(uiapp, this);
                            break;
                        }
                    case RvtRequestActionId.IMPORT_CAT_DATA:
                        {
                            HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().INF($"Execute:{actionType}");
                            RvtReqestCmds.Instance.ImportCatDataCommand(uiapp, this);
                            break;
                        }
                    case RvtRequestActionId.REMOVE_CAT_DATA:
                        {
                            HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().INF($"Execute:{actionType}");
                            RvtReqestCmds.Instance.RemoveCatDataCommand(uiapp, this);
                            break;
                        }
                    default:
                        // Any other action id lands here; the catch below handles the exception,
                        // so an unhandled id only produces an error log entry.
                        throw new InvalidOperationException($"{actionType}");
                }
            }
            catch (Exception ex)
            {
                // Catching everything keeps exceptions from escaping Execute back to Revit; only
                // the message is logged, not the stack trace.
                HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>().ERR($"Execute Failed.{ex.Message}", false);
            }
        }
        /// <summary>
        /// Plain property with no change notification, unlike ReqestResult.
        /// </summary>
        public List<Object> ActiveDataObjectArgs
        {
            get => _ActiveDataObjectArgs;
            set => _ActiveDataObjectArgs = value;
        }
        private List<Object> _ActiveDataObjectArgs = new List<Object>();
        /// <summary>
        /// Part of IExternalEventHandler; it returns a fixed name for this handler.
        /// </summary>
        public string GetName()
        {
            return "RvtRequestHandler";
        }
    }
}
