/*
 * Creates and holds the core AppControl and links it to the GUI. InitConfig builds the control,
 * hooks its GUI-update and action events, and saves the configuration. Update events are sent to
 * the message processing service. Action events release the control's GUI action sync and then may
 * disable or close the main desktop window on the UI thread. GetArchive and GetProfiles read from
 * that control, so InitConfig must run first or they throw NullReferenceException.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.ActionControl;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.SectionManager.Measurement;
using Obrinex.SGS;
using Microsoft.Extensions.DependencyInjection;

namespace Obrinex.ApoIdent.Services
{
   public class ApoIdentCoreAccessService : IApoIdentCoreService
   {
      private readonly MessageProcessingService message_processing_service;
      private AppControl control;

      /// <summary>
      /// Only required for injection into IApoIdentCoreService.
      /// </summary>
      public ApoIdentCoreAccessService(MessagePublisher publisher, MessageProcessingService service)
      {
         message_processing_service = service;
      }

      public async Task<AppControl> InitConfig(string config_dir)
      {
         // The fifth argument is passed as 0.
         control = new AppControl(Program.Login.UserChangeModeActive,
                                  config_dir,
                                  false,
                                  DeviceList.Get(),
                                  0,
                                  new MeasurementManagerFactory(),
                                  new RemoteManagerFactory());

         // The upgrade is prepared before the handlers are attached and before the configuration
         // is saved.
         control.InitSoftwareUpgrade();

         control.UpdateGuiNeeded += Update;
         control.ActionNeeded    += ProcessAction;

         control.SaveConfig();
         return control;
      }

      /// <summary>
      /// Leave is called before any window check, so the sync is released even without a desktop
      /// main window.
      /// </summary>
      public void ProcessAction(ApoActionArg arg)
      {
         control.GuiActionSync.Leave(arg);
         IApplicationLifetime lifetime = Application.Current?.ApplicationLifetime;
         var desktop = lifetime as IClassicDesktopStyleApplicationLifetime;

         if (desktop?.MainWindow is null)
         {
            return;
         }

         // Post queues the window change onto the UI thread, whichever thread raised the action.
         // Any other action type does nothing here.
         switch (arg.Action)
         {
            case ApoActionType.ContinueExit:
               Dispatcher.UIThread.Post(() => desktop.MainWindow.IsEnabled = false);
               break;

            case ApoActionType.EndExit:
               Dispatcher.UIThread.Post(() => desktop.MainWindow.Close());
               break;
         }
      }

      public void Update(UpdateArgs args)
      {
         message_processing_service.SendMessage(args);
      }

      public string GetArchive()
      {
         return control.ProfileManager.CurrentProfile.ArchiveDirPath;
      }

      public ProfileManager GetProfiles()
      {
         return control.ProfileManager;
      }
   }
}
