/*
 * Holds the English wording of the program's user-facing messages as public string constants on
 * one static class, each tagged with a StringId attribute that pairs it with a "u_" identifier.
 * Callers pick a text by member name, and the identifier on the attribute is a separate key that
 * does not follow the member name or the wording. Several texts carry composite-format
 * placeholders such as {0} and {1} that need arguments before display. Nothing is computed and no
 * call order applies, because every value is a compile-time constant that C# copies into each
 * assembly that reads it when that assembly is built.
 */
using System.Diagnostics.CodeAnalysis;
using Jaltelio.DST.Globalization;

namespace Jaltelio.DST
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public static class LanguageStrings
	{
		/// <summary>
		/// Every entry follows this shape: a StringId attribute with a literal id, then a const
		/// string holding the English text. Attribute arguments must be compile-time constants,
		/// which both parts are. Renaming the member or rewording the text leaves the id unchanged,
		/// and changing only the id leaves the text and callers unchanged.
		/// </summary>
		[StringId("u_001051")]
		public const string ProductTitle = "Jaltelio DST";

		/// <summary>
		/// Callers that need the word "Name" bind to this member, not to the literal, so rewording
		/// it here alters every screen that uses it after those assemblies are rebuilt.
		/// </summary>
		[StringId("u_001052")]
		public const string Name = "Name";

		/// <summary>
		/// SystemError, Error, Errors and UnknownError are four distinct constants with their own
		/// ids, so changing the wording of one does not touch the others even where the meanings
		/// overlap.
		/// </summary>
		[StringId("u_002489")]
		public const string SystemError = "System error";

		[StringId("u_001322")]
		public const string Success = "Success";

		[StringId("u_000097")]
		public const string Error = "Error";

		[StringId("u_001053")]
		public const string Errors = "Errors";

		/// <summary>
		/// InvalidPassword states the failure; the entry after it ends with a question mark, so the
		/// two read as a statement followed by a yes/no retry prompt.
		/// </summary>
		[StringId("u_002581")]
		public const string InvalidPassword = "Invalid password";

		[StringId("u_002582")]
		public const string TryPasswordEntryAgain = "Try password entry again?";

		[StringId("u_001092")]
		public const string Confirm = "Confirm";

		[StringId("u_001054")]
		public const string Warnings = "Warnings";

		[StringId("u_000303")]
		public const string Warning = "Warning";

		/// <summary>
		/// The member name and its text differ: Ongoing shows "In progress..." with a trailing
		/// ellipsis typed as three dots rather than a single ellipsis character.
		/// </summary>
		[StringId("u_001363")]
		public const string Ongoing = "In progress...";

		[StringId("u_002491")]
		public const string Skipped = "Skipped";

		/// <summary>
		/// The wording here does not repeat the member names: MySites reads "Previous connections"
		/// and MyDevices reads "My products", so searching the UI wording will not find these
		/// names.
		/// </summary>
		[StringId("u_001323")]
		public const string MySites = "Previous connections";

		[StringId("u_001324")]
		public const string MyDevices = "My products";

		/// <summary>
		/// Site and Sites show the word "Site", while CreateSite, RemoveSite and RenameSite below
		/// show "group"; each text is set on its own and one is not built from another.
		/// </summary>
		[StringId("u_001056")]
		public const string Site = "Site";

		[StringId("u_001058")]
		public const string Sites = "Sites";

		[StringId("u_002494")]
		public const string Adapters = "Adapters";

		[StringId("u_002583")]
		public const string ProductType = "Product type";

		[StringId("u_001060")]
		public const string NoSitesFound = "No sites found";

		[StringId("u_001061")]
		public const string CreateSite = "Create group";

		[StringId("u_001062")]
		public const string RemoveSite = "Remove group";

		[StringId("u_002495")]
		public const string RemoveAllProducts = "Remove all products";

		/// <summary>
		/// The site name goes into {0}, which the text wraps in escaped double quotes. Passed to a
		/// composite formatter such as string.Format with no argument, a text holding {0} raises a
		/// FormatException, so each placeholder text needs its values supplied.
		/// </summary>
		[StringId("u_001063")]
		public const string RemoveSiteConfirmationQuestion = "Are you sure that you want to remove the site \"{0}\"?";

		[StringId("u_001064")]
		public const string CreateDevice = "Create product";

		[StringId("u_001065")]
		public const string RemoveDevice = "Remove product";

		[StringId("u_001326")]
		public const string ClearConnectionSettings = "Clear connection settings";

		/// <summary>
		/// Unlike the short labels around it, this is a full sentence ending in a period, meant to
		/// stand alone as a message.
		/// </summary>
		[StringId("u_001327")]
		public const string ConnectionSettingsHasBeenCleared = "Connection settings has been cleared.";

		/// <summary>
		/// One argument fills {0}, the product name, shown in quotes; the text has no question mark
		/// even though its member name ends in ConfirmationQuestion.
		/// </summary>
		[StringId("u_001066")]
		public const string RemoveDeviceConfirmationQuestion = "Confirm removal of product \"{0}\"";

		[StringId("u_001067")]
		public const string Support = "Help";

		[StringId("u_002995")]
		public const string Logs = "Logs";

		[StringId("u_002584")]
		public const string PackageManager = "Software";

		/// <summary>
		/// The member is named Settings but its text is "DST settings", so other settings labels
		/// cannot reuse it without showing that prefix.
		/// </summary>
		[StringId("u_000004")]
		public const string Settings = "DST settings";

		[StringId("u_001068")]
		public const string RenameSite = "Rename group";

		[StringId("u_001069")]
		public const string RenameDevice = "Rename product";

		/// <summary>
		/// The text carries no placeholder, so it cannot say which name clashed; any caller that
		/// wants the name shown must add it.
		/// </summary>
		[StringId("u_001070")]
		public const string ThisNameAlreadyExist = "This name already exist";

		[StringId("u_001072")]
		public const string Product = "Product";

		[StringId("u_001073")]
		public const string Products = "Products";

		[StringId("u_001330")]
		public const string AddProduct = "Add a product";

		[StringId("u_001074")]
		public const string UIScaling = "User interface scaling";

		[StringId("u_000108")]
		public const string Language = "Language";

		/// <summary>
		/// Ok shows "OK" in capitals; later, PressOk has "Ok" inside its own sentence, a separate
		/// constant that this one does not feed.
		/// </summary>
		[StringId("u_000641")]
		public const string Ok = "OK";

		[StringId("u_000458")]
		public const string Cancel = "Cancel";

		[StringId("u_000456")]
		public const string Back = "Back";

		[StringId("u_000448")]
		public const string Next = "Next";

		[StringId("u_001040")]
		public const string Finish = "Finish";

		[StringId("u_000425")]
		public const string Reset = "Reset";

		/// <summary>
		/// Ids are not in member order: On carries u_000015 and Off the lower u_000014, so the
		/// number says nothing about where an entry sits in the class.
		/// </summary>
		[StringId("u_000015")]
		public const string On = "On";

		[StringId("u_000014")]
		public const string Off = "Off";

		[StringId("u_000107")]
		public const string None = "None";

		[StringId("u_000148")]
		public const string Odd = "Odd";

		[StringId("u_000149")]
		public const string Even = "Even";

		[StringId("u_001218")]
		public const string Connect = "Connect";

		[StringId("u_001219")]
		public const string Disconnect = "Disconnect";

		[StringId("u_001220")]
		public const string Connected = "Connected";

		[StringId("u_001221")]
		public const string Disconnected = "Disconnected";

		[StringId("u_001222")]
		public const string ConnectToDevice = "Connect to a product";

		[StringId("u_001331")]
		public const string DeviceIsConnected = "Product is connected";

		[StringId("u_001332")]
		public const string DeviceIsNotConnected = "Product is not connected";

		[StringId("u_001333")]
		public const string SelectProfile = "Select profile";

		[StringId("u_001334")]
		public const string Profile = "Profile";

		[StringId("u_002585")]
		public const string ConnectionMethod = "Connection method";

		[StringId("u_001225")]
		public const string IsSimulated = "Is simulated";

		[StringId("u_001226")]
		public const string SelectConnectionType = "Select connection type";

		[StringId("u_001227")]
		public const string ConnectionType = "Connection type";

		/// <summary>
		/// The serial and TCP texts below run in parallel pairs (Serial/TCPConnection,
		/// ConfigureSerial/ConfigureTCPConnection); each pair has two separate ids.
		/// </summary>
		[StringId("u_001228")]
		public const string SerialConnection = "Serial connection";

		[StringId("u_001229")]
		public const string TCPConnection = "TCP connection";

		[StringId("u_001230")]
		public const string ConfigureSerialConnection = "Configure serial connection";

		[StringId("u_001231")]
		public const string ConfigureTCPConnection = "Configure TCP connection";

		[StringId("u_001232")]
		public const string Port = "Port";

		/// <summary>
		/// The member name says BaudRate but the text is only "Baud"; InvalidBaudRate further down
		/// spells out "baud rate" in full.
		/// </summary>
		[StringId("u_000128")]
		public const string BaudRate = "Baud";

		[StringId("u_000129")]
		public const string Parity = "Parity";

		[StringId("u_001106")]
		public const string StopBits = "Stop bits";

		[StringId("u_000502")]
		public const string IPAddress = "IP address";

		[StringId("u_001234")]
		public const string NotAValidIPAddress = "Not a valid IP address";

		/// <summary>
		/// {0} takes the device name, wrapped in quotes and followed by a period inside the
		/// constant; the next entry uses the same layout.
		/// </summary>
		[StringId("u_001279")]
		public const string SuccessfullyConnectedToDevice = "Successfully connected to device: \"{0}\".";

		[StringId("u_001280")]
		public const string DisconnectedFromDevice = "Disconnected from device: \"{0}\".";

		[StringId("u_002586")]
		public const string TheConnectionToTheDeviceWasLost = "The connection to the device was lost.";

		[StringId("u_001235")]
		public const string FailedToConnectToDevice = "Failed to connect to device";

		[StringId("u_002496")]
		public const string FailedToConnectToAdapter = "Failed to connect to adapter";

		[StringId("u_001335")]
		public const string UnableToReadSerialNumberFromDevice = "Unable to read serial number from product";

		/// <summary>
		/// Two placeholders: {0} takes the serial number just read and {1} the one stored earlier,
		/// so arguments must go in that order. Swapped arguments still format without error but
		/// report the two numbers the wrong way round.
		/// </summary>
		[StringId("u_001336")]
		public const string SerialNumberReadFromDeviceDoesNotMatchPrevious = "The serial number: \"{0}\" read from the device does not match the previous one: \"{1}\". This connection will not be accepted";

		[StringId("u_002587")]
		public const string SetSerialNumber = "Set serial number";

		[StringId("u_000200")]
		public const string SerialNumber = "Serial number";

		[StringId("u_000432")]
		public const string Submit = "Submit";

		/// <summary>
		/// Simulation and the two SimulatorVirtualHMI texts share the simulator area; the developer
		/// texts after them (PrintToConsole, element history) have their own group of ids.
		/// </summary>
		[StringId("u_001236")]
		public const string Simulation = "Simulation";

		[StringId("u_001237")]
		public const string SimulatorVirtualHMI = "Simulator virtual HMI";

		[StringId("u_001238")]
		public const string OpenSimulatorHMI = "Open simulator HMI";

		[StringId("u_001239")]
		public const string OpenInFileExplorer = "Open in file explorer";

		[StringId("u_001240")]
		public const string Developer = "Developer";

		[StringId("u_001241")]
		public const string PrintToConsole = "Print to console";

		[StringId("u_002497")]
		public const string PrintElementHistory = "Print element history";

		[StringId("u_002498")]
		public const string SelectElementHistory = "Select element history";

		[StringId("u_002499")]
		public const string Element = "Element";

		[StringId("u_001337")]
		public const string ClearLocalSerialNumber = "Clear local serial number";

		[StringId("u_001242")]
		public const string OpenSession = "Open session";

		[StringId("u_001243")]
		public const string CloseSession = "Close session";

		[StringId("u_001244")]
		public const string SelectSession = "Select session";

		[StringId("u_001245")]
		public const string Session = "Session";

		[StringId("u_001246")]
		public const string Sessions = "Sessions";

		[StringId("u_001247")]
		public const string RemoveSession = "Remove session";

		[StringId("u_001281")]
		public const string RemoveAllSessions = "Remove all sessions";

		/// <summary>
		/// The single-session question takes the session name in {0}; the remove-all question
		/// beside it has no placeholder and needs no argument.
		/// </summary>
		[StringId("u_001248")]
		public const string RemoveSessionConfirmationQuestion = "Are you sure that you want to remove the session \"{0}\"?";

		[StringId("u_001282")]
		public const string RemoveAllSessionsConfirmationQuestion = "Are you sure that you want to remove all sessions?";

		[StringId("u_001249")]
		public const string ForceSoftwareRendering = "Force software rendering";

		[StringId("u_001250")]
		public const string Display = "Display";

		[StringId("u_001283")]
		public const string DeviceConnection = "Device connection";

		[StringId("u_001284")]
		public const string DeviceDisconnection = "Device disconnection";

		[StringId("u_001286")]
		public const string OnOff = "On/Off";

		/// <summary>
		/// FactoryReset and PerformFactoryReset carry separate ids; the success text
		/// FactoryResetCompleted reads "Factory reset completed!", which differs from
		/// FactoryResetSuccessfullyCompleted further down.
		/// </summary>
		[StringId("u_000402")]
		public const string FactoryReset = "Factory Reset";

		[StringId("u_002500")]
		public const string PerformFactoryReset = "Perform Factory Reset";

		[StringId("u_002501")]
		public const string UnableToFindSoftwareWithMatchingFactoryResetForThisDevice = "Unable to find software with matching factory reset for this product.";

		[StringId("u_002490")]
		public const string FactoryResetCompleted = "Factory reset completed!";

		[StringId("u_001285")]
		public const string Created = "Created";

		[StringId("u_000599")]
		public const string Version = "Version";

		[StringId("u_000478")]
		public const string Configuration = "Configuration";

		[StringId("u_001338")]
		public const string ConfigurionSubmitted = "Configuration submitted";

		[StringId("u_000006")]
		public const string Alarms = "Alarms";

		[StringId("u_000567")]
		public const string ResetAlarms = "Reset alarms";

		[StringId("u_001339")]
		public const string FailedToResetAlarms = "Failed to reset alarms";

		/// <summary>
		/// The alarm texts come in two forms: short labels ("Alarm activated"/"Alarm inactivated")
		/// and full sentences ("The alarm was ..."), each with its own id, so changing one form
		/// leaves the other as it was.
		/// </summary>
		[StringId("u_001340")]
		public const string AlarmActivated = "Alarm activated";

		[StringId("u_001341")]
		public const string AlarmInactivated = "Alarm inactivated";

		[StringId("u_001342")]
		public const string TheAlarmWasActivated = "The alarm was activated";

		[StringId("u_001343")]
		public const string TheAlarmWasInactivated = "The alarm was inactivated";

		[StringId("u_001344")]
		public const string ResettingAlarms = "Resetting alarms";

		[StringId("u_001251")]
		public const string ChangeSoftware = "Change software";

		[StringId("u_001287")]
		public const string SelectSoftwarePackage = "Select software package";

		/// <summary>
		/// The member name is brief but the text is a lead-in sentence with no placeholder and no
		/// closing punctuation, so the package name must appear next to it rather than inside it.
		/// </summary>
		[StringId("u_001345")]
		public const string SelectedSoftwarePackage = "The following software package will be installed to the product";

		[StringId("u_001346")]
		public const string SelectPort = "Select port";

		[StringId("u_001288")]
		public const string AddSoftwarePackage = "Add software package";

		[StringId("u_001289")]
		public const string Summary = "Summary";

		[StringId("u_001290")]
		public const string StartInstallation = "Start installation";

		[StringId("u_002589")]
		public const string SoftwareFileOptions = "Software file options";

		[StringId("u_001252")]
		public const string AreYouSureThatYouWantToLeave = "Are you sure that you want to leave?";

		/// <summary>
		/// A warning sentence ending in an exclamation mark; it sits after
		/// AreYouSureThatYouWantToLeave, and each is a separate constant.
		/// </summary>
		[StringId("u_001253")]
		public const string SomeSettingsHaveChangedButAreNotSavedToTheDevice = "Some settings have changed but are not saved to the device!";

		[StringId("u_001347")]
		public const string InstallingSoftware = "Installing software";

		/// <summary>
		/// The installation progress texts come in pairs: plain software (…SoftwareInstallation)
		/// and software files (…SoftwareFilesInstallation), for both the preparing and the
		/// finalizing steps, each with its own id.
		/// </summary>
		[StringId("u_001348")]
		public const string PreparingDeviceForSoftwareInstallation = "Preparing product for software installation";

		[StringId("u_002591")]
		public const string PreparingDeviceForSoftwareFilesInstallation = "Preparing product for software files installation";

		[StringId("u_001349")]
		public const string FinalizingSoftwareInstallation = "Finalizing software installation";

		[StringId("u_002592")]
		public const string FinalizingSoftwareFilesInstallation = "Finalizing software files installation";

		[StringId("u_001350")]
		public const string ReconnectingToDevice = "Reconnecting to product";

		[StringId("u_001852")]
		public const string Connecting = "Connecting";

		[StringId("u_001351")]
		public const string SoftwareInstallationCompleted = "Software installation completed";

		[StringId("u_002593")]
		public const string ApplyingResetConfiguration = "Applying reset configuration";

		[StringId("u_001352")]
		public const string FactoryResetInProgress = "Applying factory reset";

		[StringId("u_001353")]
		public const string WritingSoftwareToProduct = "Writing software to product";

		/// <summary>
		/// WritingSoftwareFileToProduct puts {0} inside escaped quotes, while
		/// InstallingSoftwareFileToDevice below places {0} bare in the middle of the sentence; the
		/// argument for each is shown exactly as those layouts place it.
		/// </summary>
		[StringId("u_002624")]
		public const string WritingSoftwareFileToProduct = "Writing software file: \"{0}\" to product";

		[StringId("u_001354")]
		public const string InstallingSoftwareFileToDevice = "Installing {0} software file to the product";

		[StringId("u_001355")]
		public const string TheSelectedSoftwarePackageIsNotCompatibleWithTheConnectedDevice = "The selected software package is not compatible with the connected product.";

		[StringId("u_002262")]
		public const string Manual = "Manual";

		[StringId("u_000460")]
		public const string ManualMode = "Manual mode";

		[StringId("u_000824")]
		public const string Auto = "Auto";

		/// <summary>
		/// MinimumTime and MaximumTime read "From date and time" and "To date and time", so their
		/// wording gives the lower and upper ends of a time range.
		/// </summary>
		[StringId("u_001356")]
		public const string MinimumTime = "From date and time";

		[StringId("u_001357")]
		public const string MaximumTime = "To date and time";

		[StringId("u_000826")]
		public const string Export = "Export";

		[StringId("u_001358")]
		public const string LogSuccessfullyExported = "Logs successfully exported";

		[StringId("u_001359")]
		public const string DoYouWishToOpenTheLogFile = "Do you wish to open the log file?";

		[StringId("u_001361")]
		public const string Filter = "Filter";

		[StringId("u_001713")]
		public const string TheDeviceIsNotResponding = "The product is not responding";

		[StringId("u_001714")]
		public const string DoYouWishToEditTheConnectionSettings = "Review the connection settings?";

		/// <summary>
		/// The {0} here follows the word "the", so the argument is shown in quotes after it, e.g.
		/// "Do you wish to stay connected to the "X"?".
		/// </summary>
		[StringId("u_002594")]
		public const string DoYouWishToStayConnectedToTheDevice = "Do you wish to stay connected to the \"{0}\"?";

		[StringId("u_001715")]
		public const string UnknownError = "Unknown error";

		[StringId("u_001716")]
		public const string ThePortIsAlreadyInUse = "The port is already in use";

		[StringId("u_001717")]
		public const string InvalidPort = "Invalid port";

		[StringId("u_001721")]
		public const string UnableToReadIdentificationValuesFromProduct = "Unable to read identification values from product";

		/// <summary>
		/// Both texts take one product-type name in {0}; they differ only in "selected" versus
		/// "current", and each has its own id.
		/// </summary>
		[StringId("u_001718")]
		public const string TheConnectedProductIsNotCompatibleWithTheSelectedProductType = "The connected product is not compatible with the selected product type: \"{0}\"";

		[StringId("u_001719")]
		public const string TheConnectedProductIsNotCompatibleWithTheCurrentProductType = "The connected product is not compatible with the current product type: \"{0}\"";

		[StringId("u_001720")]
		public const string ServiceReport = "Service report";

		[StringId("u_000449")]
		public const string Refresh = "Refresh";

		[StringId("u_001722")]
		public const string Comment = "Comment";

		[StringId("u_001723")]
		public const string ServiceReportSuccessfullyExported = "Service report successfully exported";

		[StringId("u_001724")]
		public const string DoYouWishToOpenTheSericeReportFile = "View the service report file?";

		/// <summary>
		/// {0} receives the target path or name, shown in quotes before the closing period.
		/// </summary>
		[StringId("u_001725")]
		public const string FailedToWriteServiceReportToFile = "Failed to write service report to: \"{0}\".";

		[StringId("u_001726")]
		public const string ManualRestartRequired = "Manual restart required";

		[StringId("u_001727")]
		public const string PleaseRestartTheProductManuallyAndPressOK = "Please restart the product manually and press OK when done.";

		/// <summary>
		/// The member is called SubmitToDevice but shows "Save configuration to this product", a
		/// longer label than Submit above.
		/// </summary>
		[StringId("u_001728")]
		public const string SubmitToDevice = "Save configuration to this product";

		[StringId("u_001729")]
		public const string Instructions = "Instructions";

		[StringId("u_001730")]
		public const string Progress = "Progress";

		[StringId("u_000311")]
		public const string PumpCleaningRequest = "Proceed with pump cleaning?";

		/// <summary>
		/// The \n\n pairs put a blank line between the three paragraphs when shown by a control
		/// that honours newlines; a single-line control will show them differently.
		/// </summary>
		[StringId("u_001731")]
		public const string SoftwareInstallationInstructions = "Important! Do not disconnect or power down the product while the installation is in progress. Failing to do so may harm the product.\n\nSome more text about installig software.\n\nThe product may restart after installing new software.";

		[StringId("u_002595")]
		public const string FinalizingInstallation = "Finalizing installation process";

		[StringId("u_002596")]
		public const string MissingValidSerialNumber = "Missing valid serial number";

		[StringId("u_002597")]
		public const string MissingValidSerialNumberErrorMessage = "The connected product is missing a valid serial number. This prevents DST from operation correctly. Should the serial number be changed?";

		[StringId("u_001661")]
		public const string Password = "Password";

		/// <summary>
		/// The text stops before any figure and has no placeholder, so a required count can only
		/// appear if it is appended to the string.
		/// </summary>
		[StringId("u_002598")]
		public const string TheNumberOfDigitsMustBe = "The number of digits must be";

		[StringId("u_002599")]
		public const string TheValueMustBeDigit = "The entered value must be a digit";

		/// <summary>
		/// The member name is SetPassword, but the text says setting the serial number needs a
		/// password.
		/// </summary>
		[StringId("u_002600")]
		public const string SetPassword = "Setting serial number requires a password";

		/// <summary>
		/// {0} is the package name in quotes; the sentence ends with a period although it is worded
		/// as a question.
		/// </summary>
		[StringId("u_002601")]
		public const string AreYouSureThatYouWantToRemoveTheSoftwarePackage = "Are you sure that you want to remove the software package: \"{0}\".";

		[StringId("u_002602")]
		public const string NoSoftwarePackagesAvailable = "No software packages available";

		[StringId("u_002639")]
		public const string FailedToImportSoftwarePackage = "Failed to import software package";

		[StringId("u_002640")]
		public const string TheSoftwarePackageAlreadyExists = "The software package \"{0}\" already exists.";

		[StringId("u_002641")]
		public const string UnableToUnpackSoftwarePackage = "Unable to unpack software package \"{0}\".";

		[StringId("u_002642")]
		public const string SoftwarePackageIsInvalid = "Software package \"{0}\" is invalid.";

		/// <summary>
		/// The ".dfp" extension is only part of the wording here; nothing in this class checks file
		/// types.
		/// </summary>
		[StringId("u_002603")]
		public const string DragSoftwarePackageHereToImport = "Drag software packages (.dfp) here to import";

		[StringId("u_002604")]
		public const string UnableToPerformUpgrade = "Unable to perform upgrade";

		/// <summary>
		/// Two sentences for the same action with different faults: none found versus more than one
		/// found, each with its own id.
		/// </summary>
		[StringId("u_002605")]
		public const string NoPcmAdapterConnected = "There are no PCM adapters connected. Please connect the PCM adapter to upgrade and try again.";

		[StringId("u_002606")]
		public const string MultiplePcmAdaptersConnected = "There are multiple PCM adapters connected. Please disconnect all but the one which should be upgraded.";

		[StringId("u_002607")]
		public const string ApplicationMethod = "Application Method";

		[StringId("u_002646")]
		public const string ConnectToThisDevice = "Connect to this product";

		[StringId("u_001772")]
		public const string All = "All";

		[StringId("u_002608")]
		public const string InvalidBaudRate = "Invalid baud rate";

		/// <summary>
		/// Ends with a colon and has no placeholder, so the reasons themselves come from other
		/// texts or values.
		/// </summary>
		[StringId("u_002609")]
		public const string PossibleReasons = "Possible reasons:";

		[StringId("u_002453")]
		public const string EnterPassword = "Enter password";

		[StringId("u_002935")]
		public const string Graph = "Graph";

		[StringId("u_000594")]
		public const string Time = "Time";

		[StringId("u_000420")]
		public const string Value = "Value";

		[StringId("u_002613")]
		public const string ActiveConnections = "Active connections";

		[StringId("u_002614")]
		public const string TheFollowingDevicesAreStillConnected = "The following devices are still connected:";

		[StringId("u_002615")]
		public const string TheseDevicesWillBeDisconnected = "These devices will be disconnected.";

		[StringId("u_002616")]
		public const string DoYouWishToContinue = "Do you wish to continue?";

		[StringId("u_002617")]
		public const string RecentConnections = "Recent connections";

		[StringId("u_002618")]
		public const string Clear = "Clear";

		/// <summary>
		/// The success and failure defaults both insert the package name bare into {0} with no
		/// quotes, unlike most named arguments in this class.
		/// </summary>
		[StringId("u_002645")]
		public const string DefaultSoftwareInstallationSuccessMessage = "Successfully completed installation of software package: {0}.";

		[StringId("u_002619")]
		public const string DefaultSoftwareInstallationErrorMessage = "Failed to install software package: {0}.";

		[StringId("u_002620")]
		public const string Message = "Message";

		[StringId("u_002621")]
		public const string Result = "Result";

		/// <summary>
		/// {0} takes the package name (quoted) and {1} the required version; swapping them still
		/// formats but shows the values in the wrong places.
		/// </summary>
		[StringId("u_002936")]
		public const string MinimumDSTVersion = "Software package \"{0}\" requires DST version {1} or newer to be installed.";

		[StringId("u_002949")]
		public const string PrecautionAlwaysPowerOFF = "Always power OFF and ON the product after using DST";

		[StringId("u_002950")]
		public const string ValueIsRequired = "A value is required X";

		[StringId("u_004455")]
		public const string ItemTypes = "Item types";

		/// <summary>
		/// ConnectionFailedSteps is a heading phrase; PowerToggleDrive and PressOk after it are
		/// complete step sentences with their own ids.
		/// </summary>
		[StringId("u_002965")]
		public const string ConnectionFailedSteps = "Follow these steps";

		[StringId("u_002966")]
		public const string PowerToggleDrive = "Power OFF and ON the product.";

		[StringId("u_002967")]
		public const string PressOk = "Press Ok to reconnect.";

		[StringId("u_002968")]
		public const string ProductIsNoLongerCompatible = "The settings of the machine has changed since the last connection. Please remove the connection information for the machine.";

		/// <summary>
		/// {0} is inserted without quotes after "The machine".
		/// </summary>
		[StringId("u_002969")]
		public const string ConnectionFileMissingForDevice = "The machine {0} could not be loaded.";

		[StringId("u_002970")]
		public const string ClickConnectProduct = "Click \"Connect to a product\" to connect.";

		/// <summary>
		/// {0} sits mid-sentence with no quotes, between "the" and "you are trying".
		/// </summary>
		[StringId("u_002971")]
		public const string ReconnectToDisconnectedDevice = "Please verify that the {0} you are trying to connect to is connected to the computer.";

		[StringId("u_002972")]
		public const string SelectFactoryResetPackage = "Select a factory reset package and click \"Confirm\" to perform a factory reset";

		[StringId("u_002937")]
		public const string UnableToLoadFullProductSupportForProduct = "Unable to load the full product support for the product.";

		[StringId("u_002978")]
		public const string DisconnectPcm = "Disconnect the PCM.";

		[StringId("u_002979")]
		public const string ConnectPcm = "Connect the PCM";

		[StringId("u_000475")]
		public const string Close = "Close";

		[StringId("u_003418")]
		public const string IOMManual = "IOM Manual";

		[StringId("u_001360")]
		public const string DownloadLogFile = "Download log file";

		[StringId("u_002742")]
		public const string FailedToExportLogs = "Failed to export logs";

		[StringId("u_001437")]
		public const string Description = "Description";

		/// <summary>
		/// PleaseUpdatePcm_1 and PleaseUpdatePcm_2 are two halves of one notice kept as separate
		/// constants; showing the whole notice needs both.
		/// </summary>
		[StringId("u_002986")]
		public const string PleaseUpdatePcm_1 = "New software for PCM available.";

		[StringId("u_002987")]
		public const string PleaseUpdatePcm_2 = "Download the software from TPI and update the software for the PCM.";

		/// <summary>
		/// {0} takes a version and {1} a product name, in that order.
		/// </summary>
		[StringId("u_003268")]
		public const string PleaseUpgradePcm_Sfls = "PCM SW version {0} or later is recommended to be used with the {1}. Please upgrade your PCM.";

		[StringId("u_004364")]
		public const string Information = "Information";

		[StringId("u_002988")]
		public const string OpenPdf = "Open pdf";

		[StringId("u_002994")]
		public const string FoundMatchingFactoryResetInSoftware = "Found matching factory reset in software: \"{0}\".";

		[StringId("u_002996")]
		public const string ServiceDetails = "Service details";

		[StringId("u_002669")]
		public const string ContactDetails = "Contact details";

		[StringId("u_001027")]
		public const string DateAndTime = "Date and time";

		[StringId("u_002999")]
		public const string CompanyName = "Company name";

		/// <summary>
		/// One long caution paragraph with no placeholder; the Caution and Acknowledge labels
		/// beside it are separate constants.
		/// </summary>
		[StringId("u_003799")]
		public const string DualPcmWarning = "Only one cable was detected. Dual USB cables must be connected to the PCM 001 during software update or modification. Insufficient power supply during updates may cause irreversible software fault in the device.";

		[StringId("u_001400")]
		public const string Acknowledge = "Acknowledge";

		[StringId("u_003798")]
		public const string Caution = "Caution";

		[StringId("u_000443")]
		public const string Save = "Save";

		[StringId("u_003803")]
		public const string Converters = "Converters";

		[StringId("u_003804")]
		public const string ConverterInfo = "Converter info";

		/// <summary>
		/// The factory-reset result texts from here to FailedToUpdateParameters cover failure,
		/// missing parameters, serial mismatch, unknown status, success and the confirmation
		/// prompt; only ParametersUpdateFailed takes an argument.
		/// </summary>
		[StringId("u_003814")]
		public const string FactoryResetFailed = "Failed to perform factory reset.";

		[StringId("u_003815")]
		public const string FactoryResetNoParametersOnMachine = "No factory reset parameters available on machine.";

		[StringId("u_003816")]
		public const string FactoryResetDriveSerialNumberMismatch = "Drive serial number does not match factory reset parameters.";

		/// <summary>
		/// {0} takes the parameter name or names in quotes; FailedToUpdateParameters below is the
		/// form with no argument.
		/// </summary>
		[StringId("u_003817")]
		public const string ParametersUpdateFailed = "Failed to update parameters \"{0}\".";

		[StringId("u_003818")]
		public const string FactoryResetStatusUnknown = "Unknown factory reset status.";

		[StringId("u_003819")]
		public const string FactoryResetSuccessfullyCompleted = "Factory reset successfully completed.";

		[StringId("u_003820")]
		public const string FactoryResetConfirm = "Are you sure that you want to perform a factory reset?";

		[StringId("u_003822")]
		public const string FailedToUpdateParameters = "Failed to update one or more parameters.";

		[StringId("u_003840")]
		public const string FailedTryConnectVfd = "Try connecting the VFD to the IO unit or powering on the VFD";

		/// <summary>
		/// {0} receives a location, shown in quotes.
		/// </summary>
		[StringId("u_003241")]
		public const string SeeDSTLogs = "See DST logs in \"{0}\".";

		[StringId("u_003254")]
		public const string ConnectionCancelled = "Connection cancelled on request";

		[StringId("u_003255")]
		public const string DisabledButtonActiveConnection = "Disconnect from the current device to enable connecting to a new device";

		/// <summary>
		/// The required software versions in both tooltips are plain text; nothing in this class
		/// ties them to a version check, so changing a requirement means changing this wording as
		/// well.
		/// </summary>
		[StringId("u_003256")]
		public const string DisabledFactoryResetTooltip = "Factory reset is not supported. Required I/O unit software version is 2.6.2 or greater";

		[StringId("u_003257")]
		public const string DisabledLogTooltip = "Download product event log is not supported. Required I/O unit software version is 2.5 or greater";

		[StringId("u_003267")]
		public const string LoadConfigurationFile = "Load configuration file";

		[StringId("u_003270")]
		public const string ConfigurationSuccessfullyLoaded = "The configuration file was successfully loaded.";

		[StringId("u_003271")]
		public const string FoundMatchingConfigurationFileInSoftware = "Found matching configuration file in software: \"{0}\".";

		[StringId("u_003272")]
		public const string UnableToFindSoftwareWithMatchingConfigurationFileForThisDevice = "Unable to find software with matching configuration file for this product.";

		[StringId("u_003273")]
		public const string AddConfigurationPackage = "Add configuration package";

		[StringId("u_003276")]
		public const string LoadingConfigurationFileFailed = "Loading of configuration file failed.\u00A0Check that all components are connected and powered on if applicable. Then try again.";

		/// <summary>
		/// These three member names say ImcApiServer, but their texts speak of a "software
		/// installation service".
		/// </summary>
		[StringId("u_003868")]
		public const string CheckImcApiServerInstallation = "Verify installation of software installation service";

		[StringId("u_003869")]
		public const string StartImcApiServer = "Starting software installation service";

		[StringId("u_003870")]
		public const string CloseImcApiServer = "Closing software installation service";

		/// <summary>
		/// RepairDrive shows the full "Integrated Control System (ICS)" wording, while RepairIcs
		/// and the texts that follow use only the short form "ICS".
		/// </summary>
		[StringId("u_003906")]
		public const string RepairDrive = "Repair Integrated Control System (ICS)";

		[StringId("u_003907")]
		public const string RepairIcs = "Repair ICS";

		[StringId("u_003908")]
		public const string RepairIcsResponseTitle = "Repair ICS status";

		[StringId("u_003909")]
		public const string RepairIcsSuccess = "Repair of ICS successfully completed. Please restart the drive.";

		[StringId("u_003910")]
		public const string RepairIcsFailed = "Repair of ICS failed.";

		[StringId("u_003918")]
		public const string DownloadingLog = "Downloading log";

		[StringId("u_003919")]
		public const string DownloadingExtendedLog = "Downloading extended log";

		/// <summary>
		/// A yes/no question with no placeholder, so it cannot name the new version.
		/// </summary>
		[StringId("u_003938")]
		public const string InstallNewestDST = "There is a new verison of DST, do you want to download and install it?";

		[StringId("u_000205")]
		public const string SoftwareUpdate = "Software Update";

		[StringId("u_003941")]
		public const string UpdateInterrupted = "Update was interrupted. Check your online connection.";

		[StringId("u_003954")]
		public const string UpdateCanceled = "Update was interrupted due to canceled download";

		[StringId("u_003955")]
		public const string DownloadSuccessful = "Download successful";

		[StringId("u_003956")]
		public const string DownloadDst = "Downloading latest DST";

		[StringId("u_003777")]
		public const string Update = "Update";

		[StringId("u_003957")]
		public const string ReleaseNote = "Release notes";

		[StringId("u_007315")]
		public const string ContactSupport = "Contact support for further information.";

		[StringId("u_003969")]
		public const string InvalidPublisherCert = "Invalid publisher certification.";

		/// <summary>
		/// The driver texts from here to FTDIDriversNotificationDisabled read in order: none
		/// installed, required, install now?, a label, and a confirmation once the notice is turned
		/// off.
		/// </summary>
		[StringId("u_007488")]
		public const string NoFTDIDriversInstalled = "No FTDI drivers are installed on this computer.";

		[StringId("u_007489")]
		public const string FTDIDriversRequired = "FTDI drivers are required to connect devices in DST.";

		[StringId("u_007490")]
		public const string InstallYesNo = "Do you want to install now?";

		[StringId("u_007491")]
		public const string FtdiDrivers = "FTDI drivers";

		[StringId("u_001556")]
		public const string Install = "Install";

		[StringId("u_007487")]
		public const string DisableNotification = "Disable notification";

		[StringId("u_007492")]
		public const string FTDIDriversNotificationDisabled = "FTDI drivers notification has now been disabled.";

		[StringId("u_003986")]
		public const string CanceledByUser = "Canceled by user.";

		[StringId("u_004124")]
		public const string StopMachine = "Stop the machine to activate this functionality.";

		/// <summary>
		/// A warning with no placeholder; Proceed below is the separate yes/no question that can
		/// follow it.
		/// </summary>
		[StringId("u_004125")]
		public const string UnsignedPackage = "This package is unsigned. Please be aware that it might be unsafe to use. This package will soon no longer be allowed.";

		[StringId("u_007494")]
		public const string Proceed = "Do you want to proceed?";

		/// <summary>
		/// A safety warning for factory reset, kept apart from FactoryResetConfirm so each can be
		/// shown or changed on its own.
		/// </summary>
		[StringId("u_007600")]
		public const string MachineMayStartFactoryReset = "The machine can start unexpectedly after the factory reset. To avoid danger to people, equipment, and property, take the necessary precautions.";

		[StringId("u_007611")]
		public const string DownloadLatestSwPackages = "Download the latest software packages";

		[StringId("u_007612")]
		public const string FailedDownload = "Download failed";

		[StringId("u_007613")]
		public const string CanceledDownload = "Download canceled";

		[StringId("u_007615")]
		public const string SoftwareCanNotBeInstalledWhileMachineIsRunning = "The selected software package cannot be installed while the machine runs.";

		[StringId("u_007969")]
		public const string DownloadingLatestSwPackages = "Downloading the latest software packages";

		[StringId("u_007970")]
		public const string DownloadLatestSwPackagesOnStartup = "Download the latest software packages automatically on startup";

		/// <summary>
		/// Two sentences in one constant, so both are always shown together.
		/// </summary>
		[StringId("u_008674")]
		public const string ConnectDirectlyToPCM = "The PCM software update requires a direct connection. Please disconnect from the machine and connect to the PCM.";

		[StringId("u_008708")]
		public const string ActiveConnection = "Active connection";

		[StringId("u_008984")]
		public const string DownloadedLatestIOM = "Successfully downloaded latest IOM";

		[StringId("u_008985")]
		public const string DownloadingLatestIOM = "Downloading latest IOM";

		[StringId("u_009151")]
		public const string FailedIOMDownload = "Something went wrong when trying to download latest IOM";

		/// <summary>
		/// The clear-logs texts use ids from u_009631 to u_009634, while the ClearLogs label itself
		/// carries the much lower u_003091.
		/// </summary>
		[StringId("u_009631")]
		public const string ClearLogsWarning = "This will remove all logs from the device.";

		[StringId("u_009632")]
		public const string ClearLogsSuccessfullyCompleted = "Clear logs successfully completed";

		[StringId("u_009633")]
		public const string ClearLogsFailed = "Failed to perform clear logs";

		[StringId("u_009634")]
		public const string ClearLogsDisabledTooltip = "Clear logs is not supported.";

		[StringId("u_003091")]
		public const string ClearLogs = "Clear Logs";

		/// <summary>
		/// Both texts quote the firmware file name through {0}.
		/// </summary>
		[StringId("u_009636")]
		public const string PimCopyFirmwareFileToWorkspace = "Copying firmware file \"{0}\" to workspace";

		[StringId("u_009637")]
		public const string PimWriteFirmwareFile = "Writing firmware file \"{0}\" from workspace to pim device";

		[StringId("u_009677")]
		public const string AppLogFilesSuccessfullySaved = "Application log files successfully saved";

		[StringId("u_009678")]
		public const string DoYouWishToOpenTheApplicationLogFiles = "View the application log files?";

		/// <summary>
		/// {0} takes the destination, in quotes, with no closing period.
		/// </summary>
		[StringId("u_009679")]
		public const string FailedToSaveApplicationLogFilesTo = "Failed to save the application log files to \"{0}\"";

		[StringId("u_009680")]
		public const string ApplicationLogs = "Application logs";

		[StringId("u_009928")]
		public const string WriteElementFailedTitle = "Failed to write element values";

		/// <summary>
		/// {0} is inserted bare into the sentence, between "value(s)" and "did not get", so one
		/// argument holding the names or values is expected.
		/// </summary>
		[StringId("u_009929")]
		public const string WriteElementFailedMessage = "Due to an unexpected error the value(s) {0} did not get properly written to device and will be reset. Please see logs for more information.";
	}
}
