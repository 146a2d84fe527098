/*
 * Keeps one cached instance per page type and tracks which page the panel shows. SetActivePage
 * reuses the existing page of the requested type or creates one, throws when more than one exists,
 * and fills a NotificationPage or ConfirmationPage with the passed content. Choosing WelcomePage
 * discards every other cached page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FENLARIA.PL.DocPaneViewModels;
using FENLARIA.PL.Models;
using FENLARIA.PL.Pages;
using FENLARIA.SL;

namespace FENLARIA.PL.ViewModels
{
    public class PageManager : ObservableObject
    {
        private ObservableCollection<BasePageView> pagesColl = new();
        public ObservableCollection<BasePageView> PagesColl
        {
            get => pagesColl;
            set
            {
                SetProperty(ref pagesColl, value);
                OnPropertyChanged(nameof(PagesColl));
            }
        }
        private BasePageView activePage;
        public BasePageView ActivePage
        {
            get => activePage;
            set
            {
                SetProperty(ref activePage, value);
                OnPropertyChanged(nameof(ActivePage));
            }
        }
        /// <summary>
        /// content becomes the message text through ToString, and null stays null; content2 is used
        /// only as a warnings collection for NotificationPage. Duplicate pages of type T are logged
        /// and then thrown as an error. New pages come from Activator.CreateInstance, so T needs a
        /// public parameterless constructor.
        /// </summary>
        public void SetActivePage<T>(object content = null, object content2 = null) where T : BasePageView
        {
            IEnumerable<T> pages = PagesColl.OfType<T>();
            if (pages.Count() == 1)
            {
                T page = pages.First();
                ActivePage = page as BasePageView;
                if (ActivePage is WelcomePage)
                {
                    // Clearing and re-adding leaves WelcomePage as the only cached page, so every
                    // other page is built anew the next time it is shown.
                    PagesColl.Clear();
                    PagesColl.Add(ActivePage);
                }
            }
            else if (pages.Count() > 1)
            {
                string errMsg = $"в  {nameof(PagesColl)} найдено несколько страниц {typeof(T).Name}, становится не понятно с какой страницей работать ";
                LogSrv.Instance.Error(errMsg);
                //ошибка приложения
                throw new Exception(ResourceEmbeddedSrv.Instance.GetResource(nameof(SD.EXCEPTION_MSG_APP_ERR)) + $" - {typeof(T).Name}");
            }
            else
            {
                BasePageView page = (BasePageView)Activator.CreateInstance(typeof(T));
                ActivePage = page;
                PagesColl.Add(page);
            }

            //============================================
            // загрузка элементов в base page
            //============================================
            if (ActivePage is NotificationPage)
            {
                var vm = (ActivePage as NotificationPage).DataContext as NotificationPageViewModel;
                vm.Message = content?.ToString();
                // Warnings are replaced only when content2 is such a collection; otherwise the
                // view model keeps its earlier warnings.
                if (content2 is ObservableCollection<WarningPM> warnings)
                {
                    vm.Warnings = warnings;
                }
            }
            else if (ActivePage is ConfirmationPage)
            {
                var confirmationPage = ActivePage as ConfirmationPage;
                confirmationPage.Message = content?.ToString();
            }
        }
    } 
}
