using System;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using TaldaTor.Toolbox.Revit.Managed;

namespace GarroRa
{
    // Класс-обработчик событий приложения, который запускается при загрузке и выгрузке приложения Revit.
    public class Application : ManagedApplication
    {
        private const string RibbonName = "NORRIRA";

        private static String ExecutingAssemblyPath
        {
           get
           {
              return Assembly.GetExecutingAssembly().Location;
           }
        }

        // Метод переопределения Startup(...) обязателен. Этот метод вызывается прос Revit.
        protected override Result Startup()
        {
            // Startup gets no arguments, so the ribbon is built from the UIControlledApplication
            // exposed by the base class property.
            CreateTabs(Application);

            return Result.Succeeded;
        }

        // Метод переопределения Shutdown(...) обязателен. Этот метод вызывается прос Revit.
        protected override Result Shutdown()
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Создают кнопку на ленте
        /// </summary>
        private void CreateTabs(UIControlledApplication application)
        {
            // Panel creation uses the same name as the panel text; calling this twice with the
            // same name in one session makes Revit throw.
            var panel = application.CreateRibbonPanel(RibbonName);


            // The button points at this assembly and at the proxy type's full name, so Revit loads
            // the proxy here rather than the target library directly.
            var pushButtonData = new PushButtonData(
               "NORRIRALib",
               "Каталог" + "\n" + "продукции",
               ExecutingAssemblyPath,
               typeof(ElementsCommandProxy).FullName)

            {
                LargeImage = LoadBitmap(Properties.Icons.logo_32),
                Image = LoadBitmap(Properties.Icons.logo_16),
            };

            panel.AddItem(pushButtonData);
        }

        private BitmapSource LoadBitmap(System.Drawing.Bitmap source)
        {
            // GetHbitmap creates a new GDI handle on every call; the bitmap source copies its
            // pixels, so the handle is released right after.
            var hBitmap = source.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(
                   hBitmap,
                   IntPtr.Zero,
                   System.Windows.Int32Rect.Empty,
                   BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

    }

    // Абстрактный класс, являющийся шаблоном для всех остальных классов, 
    // которые будут вызывать команды в своих целевых сборках

    public abstract class BaseCommandProxy : ManagedCommandProxy
    {
        public override string GetTargetAssembly()
        {
            // Revit resolves the command by assembly name plus the full type name built by
            // GetTargetName.
            return "JalvoTix";
        }

        protected String TargetNamespace = "JalvoTix.RevitCommands";
    }


    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ElementsCommandProxy : BaseCommandProxy
    {
        public override string GetTargetName()
        {
            // The result is "JalvoTix.RevitCommands.ElementsCommand"; renaming that class
            // in the library breaks the button.
            return TargetNamespace + ".ElementsCommand";
        }
    }
}

namespace TaldaTor.Utils
{
   public static class Version
   {
      /// <summary>
      /// Этот атрибут должен обновляться при каждом релизе согласно нумерации версий
      /// </summary>
      private const string Major = "2";
      private const string Minor = "0";
      private const string Build = "1";

      /// <summary>
      /// Номер версии Revit Add-In 
      /// </summary>
      public const string AssemblyVersion = Major + "." + Minor + "." + Build;
   }
}
