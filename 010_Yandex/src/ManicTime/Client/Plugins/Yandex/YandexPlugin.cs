using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Plugins.Common;

namespace ManicTime.Client.Plugins.Yandex
{
    public class Yandex15ApplicationStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
            if (!UrlPatternMatcher.MatchesUrlPattern(process.ProductName, process.ProcessName, process.ProductMajorVersion))
                return null;

            return UIAWindowHandleHelper.IsTopMostWindow(windowHandle) ? ApplicationStatus.Active : ApplicationStatus.Background;
        }
    }

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheByWindow)]
    public class Yandex15UrlRetriever : IDocumentRetreiver
    {
        private readonly IAutomationDocumentRetreiver _automationDocumentRetreiver;

        public Yandex15UrlRetriever(ILoggerFactory loggerFactory)
        {
            _automationDocumentRetreiver = new AutomationYandexDocumentRetreiver(loggerFactory);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (!UrlPatternMatcher.MatchesUrlPattern(application.ProductName, application.ProcessName, application.ProductMajorVersion))
                return null;

            var document = _automationDocumentRetreiver.GetDocumentFromProcess(application.WindowHandle);

            if (document != null)
                return document;

            return null;
        }
    }

    public class AutomationYandexDocumentRetreiver : IAutomationDocumentRetreiver
    {
        private readonly AutomationUrlRetreiverHelper _automationUrlRetreiverHelper;
        private readonly AutomationPath _automationPath;
        private readonly ILogger<AutomationYandexDocumentRetreiver> _logger;


        public AutomationYandexDocumentRetreiver(ILoggerFactory loggerFactory)
        {
            _automationUrlRetreiverHelper = new AutomationUrlRetreiverHelper();

            _logger = loggerFactory.CreateLogger<AutomationYandexDocumentRetreiver>();

            _automationPath = new AutomationPath(
                new[]
                {
                    new AutomationNodeRule(UIAComWrapper.ControlType.Custom),
                    new AutomationNodeRule(UIAComWrapper.ControlType.Custom),
                    new AutomationNodeRule(UIAComWrapper.ControlType.Custom),
                    new AutomationNodeRule(UIAComWrapper.ControlType.ToolBar),
                    new AutomationNodeRule(UIAComWrapper.ControlType.Group),
                }, _logger);
        }

        public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
        {
            var url = _automationPath.GetUrl(windowHandle);

            if (url != null)
            {
                return new DocumentInfo
                {
                    Url = url.ToString(),
                    Title = url.Host,
                    DataSource = _automationUrlRetreiverHelper.DataSourceWeb,
                };
            }

            return null;
        }

        public bool TestRules(IntPtr windowHandle)
        {
            return GetDocumentFromProcess(windowHandle) != null;
        }
    }
}
