// Stand-in for the WPF views (not rebuilt): a console view host. It runs the view models on one
// UI thread, prints the current screen, and takes typed lines:
//   Name=value   sets a property of the screen (for an item type, value is an item number)
//   Name [n]     runs NameCommand of the screen, else of the shell, with item n of the screen's
//                collection of the command's parameter type
//   (empty)      prints the screen again;  exit (or end of input) closes the program.
// It is also the IAlertService: each alert prints on a line of its own.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using PregledArtikala.Application.Interfaces;
using PregledArtikala.Application.ViewModels.Base;

namespace PregledArtikala.Host.Stubs
{
    public sealed class ConsoleViewHost : IAlertService
    {
        private readonly TextWriter _out = Console.Out;
        private MainScreenViewModel? _main;
        private INotifyPropertyChanged? _watchedShell, _watchedScreen;

        public void ShowAlert(string message) => Print($"[ALERT] {message}");

        public void ShowInformation(string message) => Print($"[INFO] {message}");

        public void ShowFatalErrorAndTerminate(string message)
        {
            Print($"[FATAL] {message}");
            Environment.Exit(1);
        }

        private void Print(string text)
        {
            lock (_out) _out.WriteLine(text);
        }

        /// <summary>Creates the main screen on the UI thread and serves input lines until exit.</summary>
        public int Run(Func<MainScreenViewModel> createMain, TextReader input)
        {
            using var ui = new UiDispatcher();
            var main = ui.Invoke(() =>
            {
                _main = createMain();
                _main.PropertyChanged += (_, e) => OnMainChanged(e.PropertyName);
                OnMainChanged(nameof(MainScreenViewModel.CurrentRootViewModel));
                return _main;
            });

            for (var line = input.ReadLine(); line != null && line.Trim() != "exit"; line = input.ReadLine())
            {
                var command = line.Trim();
                ui.Invoke(() =>
                {
                    try { if (command.Length > 0) Handle(command); }
                    catch (Exception ex) { Print($"[ERROR] {ex.Message}"); }
                    return 0;
                });
                Thread.Sleep(100);
                ui.Invoke(() => { PrintScreen(); return 0; });
            }

            ui.Invoke(() => { main.Dispose(); return 0; });
            return 0;
        }

        private ShellViewModel? Shell => _main?.CurrentRootViewModel as ShellViewModel;

        private object? Screen => Shell?.CurrentViewModel ?? (object?)_main?.CurrentRootViewModel;

        private void OnMainChanged(string? property)
        {
            if (property is nameof(MainScreenViewModel.DbName) or nameof(MainScreenViewModel.LastSyncMessage))
                Print($"[{property}] {(property == nameof(MainScreenViewModel.DbName) ? _main!.DbName : _main!.LastSyncMessage)}");
            if (property != nameof(MainScreenViewModel.CurrentRootViewModel)) return;
            if (_watchedShell != null) _watchedShell.PropertyChanged -= OnShellChanged;
            _watchedShell = Shell;
            if (_watchedShell != null) _watchedShell.PropertyChanged += OnShellChanged;
            OnShellChanged(null, new PropertyChangedEventArgs(nameof(ShellViewModel.CurrentViewModel)));
        }

        private void OnShellChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ShellViewModel.CurrentViewModel)) return;
            if (_watchedScreen != null) _watchedScreen.PropertyChanged -= OnScreenChanged;
            _watchedScreen = Screen as INotifyPropertyChanged;
            if (_watchedScreen != null) _watchedScreen.PropertyChanged += OnScreenChanged;
            PrintScreen();
        }

        // A screen that finishes loading is shown again, as a bound view would refresh.
        private void OnScreenChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModelBase.IsBusy) && sender is ViewModelBase { IsBusy: false })
                PrintScreen();
        }

        private void PrintScreen()
        {
            var screen = Screen;
            if (_main == null || screen == null) return;
            var text = new System.Text.StringBuilder();
            text.AppendLine($"== {screen.GetType().Name}   [DbName] {_main.DbName}   [Sync] {_main.LastSyncMessage}");
            foreach (var p in screen.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = p.GetValue(screen);
                if (IsScalar(p.PropertyType)) text.AppendLine($"  {p.Name} = {Format(value)}");
                else if (value is IEnumerable items and not string && p.PropertyType.IsGenericType)
                {
                    text.AppendLine($"  {p.Name}:");
                    int n = 1;
                    foreach (var item in items) text.AppendLine($"    {n++}. {Describe(item)}");
                }
            }
            Print(text.ToString().TrimEnd());
        }

        private static bool IsScalar(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        private static string Format(object? value) => value switch
        {
            null => "",
            IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
            _ => value.ToString() ?? ""
        };

        private static string Describe(object? item) => item == null || IsScalar(item.GetType())
            ? Format(item)
            : string.Join(", ", item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => IsScalar(p.PropertyType)).Select(p => $"{p.Name}={Format(p.GetValue(item))}"));

        private void Handle(string line)
        {
            var screen = Screen ?? throw new InvalidOperationException("No screen is shown.");
            var assignment = line.IndexOf('=');
            if (assignment > 0)
            {
                var name = line[..assignment].Trim();
                var text = line[(assignment + 1)..].Trim();
                var property = screen.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                               ?? throw new InvalidOperationException($"{screen.GetType().Name} has no property {name}.");
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(screen, IsScalar(type)
                    ? Convert.ChangeType(text, type, CultureInfo.CurrentCulture)
                    : Item(screen, type, int.Parse(text)));
                return;
            }

            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var (target, commandProperty) = new[] { screen, Shell }
                .Select(t => (Target: t, Property: t?.GetType().GetProperty(parts[0] + "Command", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)))
                .FirstOrDefault(c => c.Property != null);
            if (commandProperty == null) throw new InvalidOperationException($"There is no command {parts[0]} here.");
            var command = (ICommand)commandProperty.GetValue(target)!;
            object? parameter = null;
            if (parts.Length > 1)
            {
                var parameterType = commandProperty.PropertyType.IsGenericType ? commandProperty.PropertyType.GetGenericArguments()[0] : typeof(object);
                parameter = Item(screen, parameterType, int.Parse(parts[1]));
            }
            command.Execute(parameter);
        }

        /// <summary>Item n (from 1) of the screen's collection whose items are of the given type.</summary>
        private static object Item(object screen, Type itemType, int number)
        {
            var collection = screen.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => typeof(IEnumerable<>).MakeGenericType(itemType).IsAssignableFrom(p.PropertyType))
                .Select(p => ((IEnumerable)p.GetValue(screen)!).Cast<object>().ToList())
                .FirstOrDefault(items => items.Count > 0)
                ?? throw new InvalidOperationException($"No {itemType.Name} items are shown.");
            return collection[number - 1];
        }
    }
}
