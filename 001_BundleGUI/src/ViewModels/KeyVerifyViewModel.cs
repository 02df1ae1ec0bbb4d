/*
 * Keeps the five-part product key that is typed or loaded in the installer, checks it whenever any
 * part changes, and exposes the outcome as flags that drive the key page. Each SubKey setter calls
 * VerifyKey. VerifyKey resets the status flags, asks ActivationHelper for a verdict and adjusts
 * component choices and edition flags on the shared MainViewModel. When the key is accepted, it
 * also stores encoded forms of the decoded key. ReadD1EncodedData and SetDefaultKey seed the key
 * and PreKey before verifying, and a trial key is compared against PreKey. The install-mode flags
 * decide whether the page shows install or upgrade wording and whether the key can be edited.
 */
using BundleGUI.Activation;
using BundleGUI.Activation.Enums;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BundleGUI.ViewModels
{
    /// <summary>
    /// Every setter here raises change notifications only when the value really changes. Assigning
    /// the same value twice neither notifies bindings nor re-runs verification.
    /// </summary>
    public class KeyVerifyViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Owning view model, shared with the rest of the installer. It is read for detection
        /// state, upgrade mode and the AIP choice. It is written with component selections, the
        /// trial and cluster flags and the overall key validity.
        /// </summary>
        private MainViewModel _main;

        /// <summary>
        /// Key parts start empty, so Key initially reads "----".
        /// </summary>
        private string _subKey1 = "";

        private string _subKey2 = "";

        private string _subKey3 = "";

        private string _subKey4 = "";

        private string _subKey5 = "";

        /// <summary>
        /// Key that was preloaded from stored data or from a default. VerifyKey decodes it to tell
        /// whether a trial key was already in use.
        /// </summary>
        private string _preKey = "";

        /// <summary>
        /// The encoded values are filled by ReadD1EncodedData (D1 only) or by
        /// GenerateRegistryEncodedData after a key is accepted. They keep their last value when a
        /// later key fails, because the failing paths never reach GenerateRegistryEncodedData.
        /// </summary>
        private string _d1EncodedData = "";

        private string _s1EncodedData = "";

        private string _keyLangEncodedData = "";

        private string _keyTitle = "";

        /// <summary>
        /// Starts true, so IsKeyValid is false until a key has been checked.
        /// </summary>
        private bool _isKeyEmpty = true;

        private bool _isKeyNotValid = false;

        private bool _isKeyExpired = false;

        private bool _isKeyHyperVEdition = false;

        private bool _isKeyTrailedAgain = false;

        private bool _isNSISAipInstalled = false;

        private bool _isCleanInstall = true;

        public KeyVerifyViewModel(MainViewModel main) {
            _main = main;
        }

        /// <summary>
        /// Upgrade wording wins when IsNSISAipInstalled is set or this is not a clean install. Only
        /// a fresh install gets the install title, with an OEM variant for OEM builds. Both setters
        /// that feed this property raise InstallTitle.
        /// </summary>
        public string InstallTitle {
            get {
                ResourceDictionary localization = Localization.GetResourceDict();
                string upgradeTitle = localization["UpgradeProduct"].ToString();
                string installTitle = MainBA.Model.IsOEMBuild ? localization["InstallProductOEM"].ToString() : localization["InstallProduct"].ToString();

                if (IsNSISAipInstalled) return upgradeTitle;

				if (!IsCleanInstall) return upgradeTitle;
                return installTitle;
            }
        }

        /// <summary>
        /// True in exactly the case where InstallTitle shows the install title rather than the
        /// upgrade one.
        /// </summary>
        public bool IsRealInstall {
            get {
                return (!IsNSISAipInstalled && IsCleanInstall);
            }
        }

        public bool IsCleanInstall {
            get { return _isCleanInstall; }
            set {
                if (_isCleanInstall != value) {
                    _isCleanInstall = value;
                    OnPropertyChanged("IsCleanInstall");
                    OnPropertyChanged("InstallTitle");
                }
            }
        }

        public bool IsNSISAipInstalled {
            get { return _isNSISAipInstalled; }
            set {
                if (_isNSISAipInstalled != value) {
                    _isNSISAipInstalled = value;
                    OnPropertyChanged("IsNSISAipInstalled");
                    OnPropertyChanged("InstallTitle");
                    OnPropertyChanged("DisplayComponents");
                    OnPropertyChanged("IsUpgradeInstall");
                }
            }
        }

        /// <summary>
        /// The key is editable only when both conditions hold. First, nothing was detected or no
        /// encoded key is stored in the model. Second, the run is not an upgrade, AIP is being
        /// installed and the run is not silent. Example: a detected product with stored D1 data
        /// keeps the key locked.
        /// </summary>
        public bool EnableInputKey {
            get {
                return (_main.DetectState == BundleGUI.Enums.DetectionState.Absent || string.IsNullOrEmpty(MainBA.Model.D1EncodedData)) && 
                    (!_main.InstallationViewModel.Upgrade && _main.InstallAip && MainBA.IsSilentMode() == false);
            }
        }

        /// <summary>
        /// Component choices are offered only when the run is neither an upgrade nor an
        /// IsNSISAipInstalled install.
        /// </summary>
        public bool DisplayComponents {
            get {
                return (!_main.InstallationViewModel.Upgrade && !IsNSISAipInstalled);
            }
        }

        /// <summary>
        /// Passed to ActivationHelper.VerifyProductKey, so verification is told whether this run
        /// upgrades an existing install.
        /// </summary>
        public bool IsUpgradeInstall {
            get {
                return _main.InstallationViewModel.Upgrade || IsNSISAipInstalled;
            }
        }

        public bool IsShowProductKey {
            get {
                return !MainBA.Model.IsOEMBuild;
            }
        }

        /// <summary>
        /// Each part setter re-runs the full verification and refreshes _main.IsKeyValid, so a
        /// change in any one box updates the validity flags at once.
        /// </summary>
        public string SubKey1 {
            get { return _subKey1; }
            set {
                if (_subKey1 != value) {
                    _subKey1 = value;
                    OnPropertyChanged("SubKey1");
                    VerifyKey();
                }
            }
        }

        public string SubKey2 {
            get { return _subKey2; }
            set {
                if (_subKey2 != value) {
                    _subKey2 = value;
                    OnPropertyChanged("SubKey2");
                    VerifyKey();
                }
            }
        }

        public string SubKey3 {
            get { return _subKey3; }
            set {
                if (_subKey3 != value) {
                    _subKey3 = value;
                    OnPropertyChanged("SubKey3");
                    VerifyKey();
                }
            }
        }

        public string SubKey4 {
            get { return _subKey4; }
            set {
                if (_subKey4 != value) {
                    _subKey4 = value;
                    OnPropertyChanged("SubKey4");
                    VerifyKey();
                }
            }
        }

        public string SubKey5 {
            get { return _subKey5; }
            set {
                if (_subKey5 != value) {
                    _subKey5 = value;
                    OnPropertyChanged("SubKey5");
                    VerifyKey();
                }
            }
        }

        /// <summary>
        /// The getter always joins the five parts with dashes; for example, parts AAAAAA to EEEEEE
        /// give "AAAAAA-BBBBBB-CCCCCC-DDDDDD-EEEEEE". The setter accepts only five groups of six
        /// uppercase letters or digits. Any other string, such as lowercase or differently grouped
        /// text, leaves the parts untouched and sets no flag.
        /// </summary>
        public string Key {
            get { return string.Format("{0}-{1}-{2}-{3}-{4}", _subKey1, _subKey2, _subKey3, _subKey4, _subKey5); }
            set {
                if (IsKeyMatchPattern(value)) {
                    string[] arrKey = value.Split('-');
                    // Parts are assigned one at a time, and each changed part triggers its own
                    // VerifyKey. Verification therefore runs once per changed group, while the
                    // later groups still hold their old text.
                    SubKey1 = arrKey[0];
                    SubKey2 = arrKey[1];
                    SubKey3 = arrKey[2];
                    SubKey4 = arrKey[3];
                    SubKey5 = arrKey[4];
                }
            }
        }

        /// <summary>
        /// Plain storage without change notification. ReadD1EncodedData and SetDefaultKey set it
        /// before they verify.
        /// </summary>
        public string PreKey {
            get { return _preKey; }
            set {
                _preKey = value;
            }
        }

        public string D1EncodedData {
            get {
                return _d1EncodedData;
            }
        }

        public string S1EncodedData {
            get {
                return _s1EncodedData;
            }
        }

        /// <summary>
        /// Valid only when none of the five problem flags is set.
        /// </summary>
        public bool IsKeyValid {
            get { return !IsKeyEmpty && !IsKeyNotValid && !IsKeyExpired && !IsKeyHyperVEdition && !IsKeyTrailedAgain; }
        }

        public bool IsKeyEmpty {
            get { return _isKeyEmpty; }
            set {
                if (_isKeyEmpty != value) {
                    _isKeyEmpty = value;
                    OnPropertyChanged("IsKeyEmpty");
                }
            }
        }

        public bool IsKeyTrailedAgain {
            get { return _isKeyTrailedAgain; }
            set {
                if (_isKeyTrailedAgain != value) {
                    _isKeyTrailedAgain = value;
                    OnPropertyChanged("IsKeyTrailedAgain");
                    OnPropertyChanged("IsKeyValid");
                }
            }
        }
        public bool IsKeyNotValid {
            get { return _isKeyNotValid; }
            set {
                if (_isKeyNotValid != value) {
                    _isKeyNotValid = value;
                    OnPropertyChanged("IsKeyNotValid");
                    OnPropertyChanged("IsKeyValid");
                }
            }
        }
        public bool IsKeyExpired {
            get { return _isKeyExpired; }
            set {
                if (_isKeyExpired != value) {
                    _isKeyExpired = value;
                    OnPropertyChanged("IsKeyExpired");
                    OnPropertyChanged("IsKeyValid");
                }
            }
        }
        public bool IsKeyHyperVEdition {
            get { return _isKeyHyperVEdition; }
            set {
                if (_isKeyHyperVEdition != value) {
                    _isKeyHyperVEdition = value;
                    OnPropertyChanged("IsKeyHyperVEdition");
                    OnPropertyChanged("IsKeyValid");
                }
            }
        }

        /// <summary>
        /// The value lives on MainViewModel so that EnableComponents there can use it. Its setter
        /// there raises EnableComponents, while this setter raises only the local name.
        /// </summary>
        public bool IsNotTrialKey {
            get { return _main.IsNotTrialKey; }
            set {
                if (_main.IsNotTrialKey != value) {
                    _main.IsNotTrialKey = value;
                    OnPropertyChanged("IsNotTrialKey");
                }
            }
        }

        public string KeyLangEncodedData {
            get {
                return _keyLangEncodedData;
            }
        }

        /// <summary>
        /// Checks the currently composed key, then copies the result to MainViewModel, whose setter
        /// refreshes IsEnableCreateMsi.
        /// </summary>
        public void VerifyKey() {
            VerifyKey(Key);
            _main.IsKeyValid = IsKeyValid;
        }

        /// <summary>
        /// Restores a key from encoded registry data. The data is decoded and split on ':', the
        /// first field is taken as the key, and that key becomes PreKey before verification.
        /// </summary>
        public void ReadD1EncodedData(string d1EncodedData)
        {
            // With no data, the method stores no encoded data, leaves PreKey as it was and runs no
            // verification.
            if (string.IsNullOrEmpty(d1EncodedData))
            {
                this.Key = string.Empty;
                return;
            }

            // Stored before decoding, so D1EncodedData reflects the raw input even when the key
            // inside is rejected below.
            this._d1EncodedData = d1EncodedData;

            string[] decodedKey = ActivationHelper.GetInstance().DecodeProductKeyRegistry(d1EncodedData).Split(':');

            if (decodedKey.Length > 0)
            {
                // A seventh field equal to either of these two values rejects the stored key. The
                // method then returns without setting PreKey or verifying.
                if (decodedKey.Length > 6 && (decodedKey[6] == "35" || decodedKey[6] == "61"))
                {
                    this.Key = string.Empty;
                    return;
                }
                else
                {
                    // If the first field does not fit the key pattern, the Key setter ignores it.
                    // PreKey below then takes whatever parts were already entered.
                    this.Key = decodedKey[0];
                }
            }

            this.PreKey = this.Key;
            this.VerifyKey();
        }

        /// <summary>
        /// Same seeding as ReadD1EncodedData, but for a plain key. PreKey receives the raw argument
        /// even when the Key setter rejects its format.
        /// </summary>
        public void SetDefaultKey(string key) {
            this.Key = key;
            this.PreKey = key;
            this.VerifyKey();
        }

        /// <summary>
        /// Builds three stored forms of an accepted decoded key: the registry encoding, a lowercase
        /// MD5 hash of the fixed prefix plus the key, and the key's language encoding. The fields
        /// are assigned in order, so if a later step throws, the earlier fields already hold the
        /// new values. The error is only shown in a message box.
        /// </summary>
        public void GenerateRegistryEncodedData(string decodedKey) {
            try {
                _d1EncodedData = ActivationHelper.GetInstance().EncodeProductKeyRegistry(decodedKey);
                _s1EncodedData = MD5Hasher.GetMD5Hash(Constants.PrineFen.MD5_Prefix + decodedKey).ToLower();
                _keyLangEncodedData = KeyVerification.GetEncodedKeyLanguage(decodedKey);
            } catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Any decoding exception is reported in a message box and turned into an empty string, so
        /// callers carry on with "" instead of failing.
        /// </summary>
        private string DecodeProductKey(string key) {
            try {
                return ActivationHelper.GetInstance().DecodeProductKey(key);
            } catch (Exception e) {
                MessageBox.Show(e.Message);
            }

            return "";
        }

        /// <summary>
        /// Clears the status flags, restores component defaults if the key is editable, and stops
        /// on an empty key. Otherwise it asks ActivationHelper for a verdict and applies per-result
        /// side effects. A key that survives has its EU and cluster flags and its encoded data
        /// recorded.
        /// </summary>
        private void VerifyKey(string key) {
            ResetKeyStatus();

            // Components are reset to all on, with the Linux flag off, before each check. A
            // restriction from an earlier OnlyAllowGUI result therefore does not outlast a key
            // change.
            if (EnableInputKey) ResetComponetStatus();

            if (KeyVerification.CheckKeyEmpty(key)) {
                IsKeyEmpty = true;
                return;
            }

            KeyVerifyResult result = ActivationHelper.GetInstance().VerifyProductKey(key, IsUpgradeInstall);

            // Only these four results count as accepted. Any other result marks the key invalid
            // and skips the encoded data.
            if (result != KeyVerifyResult.OK && result != KeyVerifyResult.OnlyAllowGUI && result != KeyVerifyResult.IsTrialKey && result != KeyVerifyResult.HBAKey) {
                IsKeyNotValid = true;
                return;
            }

			// An OnlyAllowGUI key keeps only the console. Turning IsAgent off on MainViewModel
			// also clears the mount and tracking drivers in the model, and setting IsLinuxKey
			// locks the component choices through EnableComponents.
			if (result == KeyVerifyResult.OnlyAllowGUI) {
                _main.IsAgent = false;
                _main.IsMountDriver = false;
                _main.IsImageExplorer = false;
                _main.IsConsole = true;
                _main.IsLinuxKey = true;
            }

            // A trial key clears IsNotTrialKey. If PreKey also decodes to a trial key,
            // IsKeyTrailedAgain is set and nothing is encoded.
            if (result == KeyVerifyResult.IsTrialKey) {
                IsNotTrialKey = false;
                if (KeyVerification.GetKeyType(DecodeProductKey(PreKey)) == KeyType.Trial) {
                    IsKeyTrailedAgain = true;
                    return;
                }
            }

            // Reached for every accepted result. EU state goes to the shared model, and the
            // cluster flag goes to MainViewModel, where it changes IsEnableCancelBtn.
            string decodedKey = DecodeProductKey(key);
            MainBA.Model.IsEUKey = KeyVerification.CheckIsEU(decodedKey);
            _main.IsClusterKey = KeyVerification.CheckClusterEdition(decodedKey);

            GenerateRegistryEncodedData(decodedKey);
        }

        private void VerifyKeyOld(string key) {
            ResetKeyStatus();

            if (KeyVerification.CheckKeyEmpty(key)) {
                IsKeyEmpty = true;
                return;
            }

            if (!KeyVerification.CheckKeyPattern(key)) {
                IsKeyNotValid = true;
                return;
            }

            string decodedKey = DecodeProductKey(key);
            IsNotTrialKey = KeyVerification.GetKeyType(decodedKey) != KeyType.Trial;

            if (!KeyVerification.CheckKeyValid(decodedKey)) {
                IsKeyNotValid = true;
                return;
            }

            if (!KeyVerification.CheckInstallLimit(decodedKey)) {
                IsKeyNotValid = true;
                return;
            }

            if (IsNotTrialKey) {
                if (KeyVerification.IsPersonalEdition(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (!KeyVerification.CheckDesktopEdition(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (!KeyVerification.CheckSBSEdition(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (!KeyVerification.CheckClusterEdition(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (!KeyVerification.CheckNoVirtualHost(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (!KeyVerification.CheckNoVirtualGuest(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (KeyVerification.CheckITPro(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (KeyVerification.CheckIsLinux(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (KeyVerification.CheckIsVStandby(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (KeyVerification.CheckIsSOLNETOR(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (KeyVerification.CheckIsSyvanex(decodedKey)) {
                    IsKeyNotValid = true;
                    return;
                }
            } else {
                if (KeyVerification.CheckTrailKeyUseAgain(decodedKey, PreKey)) {
                    IsKeyNotValid = true;
                    return;
                }

                if (KeyVerification.CheckIsServerClusterHAETrial(decodedKey)) {
                    IsKeyNotValid = false;
                } else {
                    if (KeyVerification.CheckIsClusterTrialOnClient(decodedKey) || KeyVerification.CheckIsHyperVTrialOnClient(decodedKey)) {
                        IsKeyNotValid = true;
                        return;
                    }
                }
            }

            GenerateRegistryEncodedData(decodedKey);
        }

        /// <summary>
        /// Default component selection for an editable key. Setting IsAgent to true does not turn
        /// the drivers back on by itself, so the mount driver is set separately after it.
        /// </summary>
        private void ResetComponetStatus() {
            _main.IsAgent = true;
            _main.IsMountDriver = true;
            _main.IsImageExplorer = true;
            _main.IsConsole = true;
            _main.IsLinuxKey = false;
        }

        /// <summary>
        /// Clears the empty, invalid, expired and HyperV flags, so a verdict from the previous key
        /// does not carry over.
        /// </summary>
        private void ResetKeyStatus() {
            IsKeyEmpty = false;
            IsKeyNotValid = false;
            IsKeyExpired = false;
            IsKeyHyperVEdition = false;
        }

        /// <summary>
        /// Anchored pattern for exactly five dash-separated groups of six A-Z or 0-9 characters, 34
        /// characters in all. Lowercase letters or a trailing space make it fail.
        /// </summary>
        private bool IsKeyMatchPattern(string key) {
            string keyPattern = "^[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}$";
            return System.Text.RegularExpressions.Regex.IsMatch(key, keyPattern);
        }
    }
}
