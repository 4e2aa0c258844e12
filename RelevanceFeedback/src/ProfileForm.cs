/*
 * A profile launcher window that lets the user run, create or delete a saved profile. The
 * constructor builds folder paths under the current working directory, loads the four kinds of
 * components with Profile.LoadComponents and the saved profiles with Profile.LoadProfiles, and
 * fills the list boxes. One set of controls serves four screens: each Open*Menu method sets which
 * controls are visible, resizes the window through ResizeForm, picks the Enter-key button and
 * records the screen in profileMenu. The shared profileButton reads profileMenu to decide whether
 * to run or remove the selected profile. While a profile runs the form is hidden, and afterwards
 * it comes back on the main menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// A form used for navigating and selecting profiles
    /// </summary>
    public class ProfileForm : Form
    {
        /// <summary>
        /// Tracks which screen is showing. profileButton_MouseClick branches on it, so each
        /// Open*Menu method must set it last, after its controls are arranged.
        /// </summary>
        private enum ProfileMenu
        {
            MAIN,
            LOAD,
            NEW,
            REMOVE
        }

        #region Code CustomSize

        /// <summary>
        /// All five paths are worked out once in the constructor from the process's current
        /// directory, so a later change of directory does not move them.
        /// </summary>
        private string workingDir;
        private string profileDir;
        private string interfaceDir;
        private string offlineDir;
        private string onlineDir;
        private string storageDir;

        /// <summary>
        /// Filled once in the constructor and never changed afterwards. The same lists are also
        /// handed to Profile.LoadProfiles, so they must be loaded before the saved profiles are.
        /// </summary>
        private System.Collections.Generic.List<Profile.IInterfaceComponent> interfaceComponents;
        private System.Collections.Generic.List<Profile.IOfflineComponent> offlineComponents;
        private System.Collections.Generic.List<Profile.IOnlineComponent> onlineComponents;
        private System.Collections.Generic.List<Profile.IStorageComponent> storageComponents;
        /// <summary>
        /// Holds the real Profile objects. When it is empty, profileList holds a placeholder string
        /// instead, which is why the code tests profiles.Count rather than profileList.Items.Count
        /// to tell whether real entries exist.
        /// </summary>
        private System.Collections.Generic.List<Profile> profiles;

        /// <summary>
        /// Client-area sizes for each screen, passed to ResizeForm whenever that screen opens.
        /// </summary>
        private Size mainSize;
        private Size loadSize;
        private Size newSize;
        private Size removeSize;
        private string mainTitle;
        private string loadTitle;
        private string newTitle;
        private string removeTitle;
        /// <summary>
        /// profileButton is shared by the load and remove screens, so its caption is swapped from
        /// these values. removeText also restores the caption after the temporary "removing..."
        /// text.
        /// </summary>
        private string loadText;
        private string removeText;

        private ProfileMenu profileMenu;

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button loadProfileButton;
        private System.Windows.Forms.Button newProfileButton;
        private System.Windows.Forms.Button removeProfileButton;
        private System.Windows.Forms.Button profileButton;
        private System.Windows.Forms.ListBox profileList;
        private System.Windows.Forms.Button backButton;
        private System.Windows.Forms.Label storageLabel;
        private System.Windows.Forms.Label offlineLabel;
        private System.Windows.Forms.Label onlineLabel;
        private System.Windows.Forms.Label interfaceLabel;
        private System.Windows.Forms.Button createButton;
        private System.Windows.Forms.ListBox storageList;
        private System.Windows.Forms.ListBox offlineList;
        private System.Windows.Forms.ListBox onlineList;
        private System.Windows.Forms.ListBox interfaceList;

        /// <summary>
        /// Releases all resources used by the <see cref="T:System.Windows.Forms.Form" />.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // disposing is true only on an explicit Dispose call. Managed members such as the
            // container are touched only in that case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout. The constructor later overrides the size, position and visibility
        /// of almost every control here, so layout changes belong in the constructor's custom
        /// block.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileForm));
            this.loadProfileButton = new System.Windows.Forms.Button();
            this.newProfileButton = new System.Windows.Forms.Button();
            this.removeProfileButton = new System.Windows.Forms.Button();
            this.profileButton = new System.Windows.Forms.Button();
            this.profileList = new System.Windows.Forms.ListBox();
            this.backButton = new System.Windows.Forms.Button();
            this.storageLabel = new System.Windows.Forms.Label();
            this.offlineLabel = new System.Windows.Forms.Label();
            this.onlineLabel = new System.Windows.Forms.Label();
            this.interfaceLabel = new System.Windows.Forms.Label();
            this.createButton = new System.Windows.Forms.Button();
            this.storageList = new System.Windows.Forms.ListBox();
            this.offlineList = new System.Windows.Forms.ListBox();
            this.onlineList = new System.Windows.Forms.ListBox();
            this.interfaceList = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // loadProfileButton
            // 
            this.loadProfileButton.FlatStyle = FlatStyle.System;
            this.loadProfileButton.Location = new System.Drawing.Point(81, 8);
            this.loadProfileButton.Name = "loadProfileButton";
            this.loadProfileButton.Size = new System.Drawing.Size(244, 47);
            this.loadProfileButton.TabIndex = 0;
            this.loadProfileButton.Text = "Load Profile";
            this.loadProfileButton.UseVisualStyleBackColor = true;
            this.loadProfileButton.Click += new System.EventHandler(this.loadProfileButton_Click);
            // 
            // newProfileButton
            // 
            this.newProfileButton.FlatStyle = FlatStyle.System;
            this.newProfileButton.Location = new System.Drawing.Point(81, 61);
            this.newProfileButton.Name = "newProfileButton";
            this.newProfileButton.Size = new System.Drawing.Size(244, 47);
            this.newProfileButton.TabIndex = 1;
            this.newProfileButton.Text = "New Profile";
            this.newProfileButton.UseVisualStyleBackColor = true;
            this.newProfileButton.Click += new System.EventHandler(this.newProfileButton_Click);
            // 
            // removeProfileButton
            // 
            this.removeProfileButton.FlatStyle = FlatStyle.System;
            this.removeProfileButton.Location = new System.Drawing.Point(81, 114);
            this.removeProfileButton.Name = "removeProfileButton";
            this.removeProfileButton.Size = new System.Drawing.Size(244, 47);
            this.removeProfileButton.TabIndex = 2;
            this.removeProfileButton.Text = "Remove Profile";
            this.removeProfileButton.UseVisualStyleBackColor = true;
            this.removeProfileButton.Click += new System.EventHandler(this.removeProfileButton_Click);
            // 
            // profileButton
            // 
            this.profileButton.FlatStyle = FlatStyle.System;
            this.profileButton.Location = new System.Drawing.Point(48, 346);
            this.profileButton.Name = "profileButton";
            this.profileButton.Size = new System.Drawing.Size(180, 40);
            this.profileButton.TabIndex = 4;
            this.profileButton.Text = "Load profile";
            this.profileButton.UseVisualStyleBackColor = true;
            this.profileButton.Click += new System.EventHandler(this.profileButton_MouseClick);
            // 
            // profileList
            // 
            this.profileList.FormattingEnabled = true;
            this.profileList.Location = new System.Drawing.Point(48, 193);
            this.profileList.Name = "profileList";
            this.profileList.Size = new System.Drawing.Size(180, 147);
            this.profileList.Sorted = true;
            this.profileList.TabIndex = 3;
            this.profileList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.profileList_MouseDoubleClick);
            // 
            // backButton
            // 
            this.backButton.FlatStyle = FlatStyle.System;
            this.backButton.Location = new System.Drawing.Point(145, 392);
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(180, 40);
            this.backButton.TabIndex = 7;
            this.backButton.Text = "Back to main menu";
            this.backButton.UseVisualStyleBackColor = true;
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // storageLabel
            // 
            this.storageLabel.AutoSize = true;
            this.storageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.storageLabel.Location = new System.Drawing.Point(1016, 173);
            this.storageLabel.Name = "storageLabel";
            this.storageLabel.Size = new System.Drawing.Size(124, 13);
            this.storageLabel.TabIndex = 18;
            this.storageLabel.Text = "Storage Components";
            this.storageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // offlineLabel
            // 
            this.offlineLabel.AutoSize = true;
            this.offlineLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.offlineLabel.Location = new System.Drawing.Point(831, 173);
            this.offlineLabel.Name = "offlineLabel";
            this.offlineLabel.Size = new System.Drawing.Size(170, 13);
            this.offlineLabel.TabIndex = 17;
            this.offlineLabel.Text = "Offline Learning Components";
            this.offlineLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // onlineLabel
            // 
            this.onlineLabel.AutoSize = true;
            this.onlineLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.onlineLabel.Location = new System.Drawing.Point(644, 173);
            this.onlineLabel.Name = "onlineLabel";
            this.onlineLabel.Size = new System.Drawing.Size(169, 13);
            this.onlineLabel.TabIndex = 16;
            this.onlineLabel.Text = "Online Learning Components";
            this.onlineLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // interfaceLabel
            // 
            this.interfaceLabel.AutoSize = true;
            this.interfaceLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.interfaceLabel.Location = new System.Drawing.Point(477, 173);
            this.interfaceLabel.Name = "interfaceLabel";
            this.interfaceLabel.Size = new System.Drawing.Size(131, 13);
            this.interfaceLabel.TabIndex = 15;
            this.interfaceLabel.Text = "Interface Components";
            this.interfaceLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // createButton
            // 
            this.createButton.FlatStyle = FlatStyle.System;
            this.createButton.Location = new System.Drawing.Point(701, 346);
            this.createButton.Name = "createButton";
            this.createButton.Size = new System.Drawing.Size(180, 40);
            this.createButton.TabIndex = 14;
            this.createButton.Text = "Create profile";
            this.createButton.UseVisualStyleBackColor = true;
            this.createButton.Click += new System.EventHandler(this.createButton_Click);
            // 
            // storageList
            // 
            this.storageList.FormattingEnabled = true;
            this.storageList.Location = new System.Drawing.Point(980, 193);
            this.storageList.Name = "storageList";
            this.storageList.Size = new System.Drawing.Size(180, 147);
            this.storageList.Sorted = true;
            this.storageList.TabIndex = 13;
            // 
            // offlineList
            // 
            this.offlineList.FormattingEnabled = true;
            this.offlineList.Location = new System.Drawing.Point(794, 193);
            this.offlineList.Name = "offlineList";
            this.offlineList.Size = new System.Drawing.Size(180, 147);
            this.offlineList.Sorted = true;
            this.offlineList.TabIndex = 12;
            // 
            // onlineList
            // 
            this.onlineList.FormattingEnabled = true;
            this.onlineList.Location = new System.Drawing.Point(608, 193);
            this.onlineList.Name = "onlineList";
            this.onlineList.Size = new System.Drawing.Size(180, 147);
            this.onlineList.Sorted = true;
            this.onlineList.TabIndex = 11;
            // 
            // interfaceList
            // 
            this.interfaceList.FormattingEnabled = true;
            this.interfaceList.Location = new System.Drawing.Point(422, 193);
            this.interfaceList.Name = "interfaceList";
            this.interfaceList.Size = new System.Drawing.Size(180, 147);
            this.interfaceList.Sorted = true;
            this.interfaceList.TabIndex = 10;
            // 
            // ProfileForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(1193, 524);
            this.Controls.Add(this.storageLabel);
            this.Controls.Add(this.offlineLabel);
            this.Controls.Add(this.onlineLabel);
            this.Controls.Add(this.interfaceLabel);
            this.Controls.Add(this.createButton);
            this.Controls.Add(this.storageList);
            this.Controls.Add(this.offlineList);
            this.Controls.Add(this.onlineList);
            this.Controls.Add(this.interfaceList);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.profileButton);
            this.Controls.Add(this.profileList);
            this.Controls.Add(this.removeProfileButton);
            this.Controls.Add(this.newProfileButton);
            this.Controls.Add(this.loadProfileButton);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ProfileForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Northwind Relevance Feedback Framework";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Code CustomCode

        /// <summary>
        /// InitializeComponent must run first so the controls exist. The custom block then hides
        /// and repositions everything before the main-menu buttons are shown. Component and profile
        /// loading comes last because it fills lists that already exist.
        /// </summary>
        public ProfileForm()
        {
            InitializeComponent();

            #region Custom Code

            // custom components
            loadProfileButton.Size = new Size(250, 50);
            // The three main buttons are 50 px tall and stacked with 3 px gaps: 12 + 50 + 3 = 65
            // and 65 + 50 + 3 = 118. The last button ends at 168, which leaves a 12 px margin
            // inside the 180 px high mainSize.
            loadProfileButton.Location = new Point(75, 12);
            loadProfileButton.Visible = false;

            newProfileButton.Size = new Size(250, 50);
            newProfileButton.Location = new Point(75, 65);
            newProfileButton.Visible = false;

            removeProfileButton.Size = new Size(250, 50);
            removeProfileButton.Location = new Point(75, 118);
            removeProfileButton.Visible = false;

            profileList.Size = new Size(180, 150);
            // Load and remove screen layout. The list fills 6..156, profileButton starts at 155,
            // and OpenLoadMenu puts backButton at 155 + 40 = 195. Width 6 + 180 + 6 = 192 and
            // height 195 + 40 + 4 = 239 give loadSize.
            profileList.Location = new Point(6, 6);
            profileList.Visible = false;

            profileButton.Size = new Size(180, 40);
            profileButton.Location = new Point(6, 155);
            profileButton.Visible = false;

            // The labels are AutoSize, so a plain Size would be overridden by the text width.
            // MinimumSize keeps them 180 px wide, so their centred text lines up over the 180 px
            // list beneath.
            interfaceLabel.MinimumSize = new Size(180, 12);
            interfaceLabel.Size = new Size(180, 12);
            interfaceLabel.Location = new Point(6, 6);
            interfaceLabel.Visible = false;

            // The four columns start at x = 6, 190, 374 and 558, each 180 px wide with a 4 px gap.
            // The last one ends at 738, and adding a 6 px margin gives newSize's width of 744.
            interfaceList.Size = new Size(180, 150);
            interfaceList.Location = new Point(6, 24);
            interfaceList.Visible = false;

            offlineLabel.MinimumSize = new Size(180, 12);
            offlineLabel.Size = new Size(180, 12);
            offlineLabel.Location = new Point(190, 6);
            offlineLabel.Visible = false;

            offlineList.Size = new Size(180, 150);
            offlineList.Location = new Point(190, 24);
            offlineList.Visible = false;

            onlineLabel.MinimumSize = new Size(180, 12);
            onlineLabel.Size = new Size(180, 12);
            onlineLabel.Location = new Point(374, 6);
            onlineLabel.Visible = false;

            onlineList.Size = new Size(180, 150);
            onlineList.Location = new Point(374, 24);
            onlineList.Visible = false;

            storageLabel.MinimumSize = new Size(180, 12);
            storageLabel.Size = new Size(180, 12);
            storageLabel.Location = new Point(558, 6);
            storageLabel.Visible = false;

            storageList.Size = new Size(180, 150);
            storageList.Location = new Point(558, 24);
            storageList.Visible = false;

            createButton.Size = new Size(180, 40);
            // (744 - 180) / 2 = 282 centres the button horizontally in the new-profile screen. Its
            // bottom edge at 213 is where OpenNewMenu places backButton, and 213 + 40 + 4 = 257
            // gives newSize's height.
            createButton.Location = new Point(282, 173);
            createButton.Visible = false;

            backButton.Size = new Size(180, 40);
            // backButton gets no location here because each screen that shows it sets its own
            // position.
            backButton.Visible = false;

            // save sizes and titles
            mainSize = new Size(400, 180);
            loadSize = new Size(192, 239);
            newSize = new Size(744, 257);
            removeSize = new Size(192, 239);
            mainTitle = "Northwind Relevance Feedback Framework";
            loadTitle = "Load profile";
            newTitle = "Create new profile";
            removeTitle = "Remove profile";

            // save buttons text, in case we want to print something else instead
            loadText = "Load Profile";
            removeText = "Remove Profile";

            // set up main menu
            ClientSize = mainSize;
            // ClientSize is assigned directly rather than through ResizeForm because the form has
            // not been shown yet, and StartPosition.CenterScreen positions it when it first
            // appears.
            this.Text = mainTitle;
            loadProfileButton.Visible = true;
            newProfileButton.Visible = true;
            removeProfileButton.Visible = true;

            profileMenu = ProfileMenu.MAIN;
            // Pressing Enter on the main menu opens the load screen. Each Open*Menu method moves
            // AcceptButton to the control that fits its screen.
            this.AcceptButton = loadProfileButton;


            #endregion

                // get all directories
                workingDir = Directory.GetCurrentDirectory();
                // Each folder is a direct child of the working directory; for example, a working
                // directory of /app yields /app/profiles.
                profileDir = workingDir + Path.DirectorySeparatorChar + "profiles";
                interfaceDir = workingDir + Path.DirectorySeparatorChar + "interface";
                offlineDir = workingDir + Path.DirectorySeparatorChar + "offline";
                onlineDir = workingDir + Path.DirectorySeparatorChar + "online";
                storageDir = workingDir + Path.DirectorySeparatorChar + "storage";

                // load component assemblies
                interfaceComponents = Profile.LoadComponents<Profile.IInterfaceComponent>(interfaceDir);
                // One generic call per component interface. The results feed both the list boxes
                // and Profile.LoadProfiles further down.
                offlineComponents = Profile.LoadComponents<Profile.IOfflineComponent>(offlineDir);
                onlineComponents = Profile.LoadComponents<Profile.IOnlineComponent>(onlineDir);
                storageComponents = Profile.LoadComponents<Profile.IStorageComponent>(storageDir);

                // fill lists with the loaded components
                foreach (Profile.IInterfaceComponent interfaceComponent in interfaceComponents)
                    interfaceList.Items.Add(interfaceComponent);
                foreach (Profile.IOfflineComponent offlineComponent in offlineComponents)
                    offlineList.Items.Add(offlineComponent);
                foreach (Profile.IOnlineComponent onlineComponent in onlineComponents)
                    onlineList.Items.Add(onlineComponent);
                foreach (Profile.IStorageComponent storageComponent in storageComponents)
                    storageList.Items.Add(storageComponent);

                // if we have at least one component of each type then enable component selection in new profile menu
                if (interfaceList.Items.Count > 0 && offlineList.Items.Count > 0 && onlineList.Items.Count > 0 && storageList.Items.Count > 0)
                {
                    // The items are the component objects themselves, so createButton_Click can
                    // cast SelectedItem back to the interface types. Pre-selecting index 0 (the
                    // first entry in sorted ToString order) makes sure each of the four casts
                    // there sees a component.
                    interfaceList.SelectedIndex = 0;
                    offlineList.SelectedIndex = 0;
                    onlineList.SelectedIndex = 0;
                    storageList.SelectedIndex = 0;
                    createButton.Enabled = true;
                }

                // if not then disable and add 'not found' message
                else
                {
                    // If any one kind is missing, all four lists become unselectable, even those
                    // that do have components. An empty list also gets a red placeholder string.
                    // createButton stays disabled, so the casts in createButton_Click are never
                    // reached with a string.
                    interfaceList.SelectionMode = SelectionMode.None;
                    if (interfaceList.Items.Count == 0)
                    {
                        interfaceList.ForeColor = Color.Red;
                        interfaceList.Items.Add("[no components found]");
                    }

                    offlineList.SelectionMode = SelectionMode.None;
                    if (offlineList.Items.Count == 0)
                    {
                        offlineList.ForeColor = Color.Red;
                        offlineList.Items.Add("[no components found]");
                    }

                    onlineList.SelectionMode = SelectionMode.None;
                    if (onlineList.Items.Count == 0)
                    {
                        onlineList.ForeColor = Color.Red;
                        onlineList.Items.Add("[no components found]");
                    }

                    storageList.SelectionMode = SelectionMode.None;
                    if (storageList.Items.Count == 0)
                    {
                        storageList.ForeColor = Color.Red;
                        storageList.Items.Add("[no components found]");
                    }

                    createButton.Enabled = false;
                }

                // load and fill list of saved profiles
                profiles = Profile.LoadProfiles(profileDir, interfaceComponents, offlineComponents, onlineComponents, storageComponents);
                // With saved profiles, the first sorted entry is selected so profileButton always
                // has a SelectedItem to act on.
                if (profiles.Count > 0)
                {
                    foreach (Profile profile in profiles)
                        profileList.Items.Add(profile);

                    profileList.SelectedIndex = 0;
                    profileButton.Enabled = true;
                }

                // if we do not have any profiles, display error and disable load/remove 'profile' button
                else
                {
                    // The placeholder is unselectable, and profileButton is disabled, so neither
                    // the button nor a double-click can treat the string as a Profile.
                    // createButton_Click and the removal branch undo or reapply this state.
                    profileList.ForeColor = Color.Red;
                    profileList.Items.Add("[no profiles found]");
                    profileList.SelectionMode = SelectionMode.None;
                    profileButton.Enabled = false;
                }
        }

        #endregion

        /// <summary>
        /// The four menu buttons only switch screens. All the real work happens in
        /// profileButton_MouseClick and createButton_Click.
        /// </summary>
        private void loadProfileButton_Click(object sender, EventArgs e)
        {
            OpenLoadMenu();
        }

        private void newProfileButton_Click(object sender, EventArgs e)
        {
            OpenNewMenu();
        }

        private void removeProfileButton_Click(object sender, EventArgs e)
        {
            OpenRemoveMenu();
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            OpenMainMenu();
        }

        private void profileList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns NoMatches when the double-click lands on empty space below
            // the items. The Enabled check blocks the placeholder state. The handler then acts on
            // SelectedItem, which the first click of the double-click has already set.
            int index = this.profileList.IndexFromPoint(e.Location);
            if (index != System.Windows.Forms.ListBox.NoMatches && profileButton.Enabled) 
            {
                profileButton_MouseClick(sender, e);
            }
        }

        /// <summary>
        /// Reached from the button or a list double-click, and only valid on the load or remove
        /// screens. The exception guards against the shared button being triggered on another
        /// screen.
        /// </summary>
        private void profileButton_MouseClick(object sender, EventArgs e)
        {
            // check what kind of menu we are in
            if (profileMenu != ProfileMenu.LOAD && profileMenu != ProfileMenu.REMOVE)
                throw new Exception("Profile button was clicked outside of load/remove menus");

            // if this is the load profile menu, then run profile
            if (profileMenu == ProfileMenu.LOAD)
            {
                // The form stays hidden until RunProfile returns. It then reopens on the main
                // menu, whatever the result.
                Hide();
                
                Profile p = (Profile)profileList.SelectedItem;
                IError output = Profile.RunProfile(p);
                // A non-zero Code means failure. The IError's ToString text is shown to the user.
                if (output.Code != 0)
                {
                    MessageBox.Show(output.ToString(), "Running profile '" + p.Name + "' failed", MessageBoxButtons.OK);
                }

                OpenMainMenu(); // once profile is done running, come back to this form
                Show();
            }

            // if this is the remove profile menu, then ask confirmation first, and then remove profile if confirmed
            else
            {
                // The profile's ToString text is both shown in the prompt and passed to
                // RemoveProfile as its name.
                DialogResult result = MessageBox.Show(this, "Are you sure you want to remove profile '" + profileList.SelectedItem.ToString() + "'?", "Confirm removal", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // disable buttons while removing
                    profileButton.Enabled = false;
                    backButton.Enabled = false;
                    profileButton.Text = "removing...";
                    // Update forces an immediate repaint so the disabled buttons and "removing..."
                    // caption appear before RemoveProfile runs on the UI thread.
                    Update();

                    // remove profile
                    IError output = Profile.RemoveProfile(profileDir, profileList.SelectedItem.ToString());

                    // restore button after removing
                    profileButton.Text = removeText;

                    // if removing the profile failed, show error message and do not update the list
                    if (output.Code != 0)
                    {
                        MessageBox.Show("Could not remove profile '" + profileList.SelectedItem.ToString() + "'\n" + output.ToString(), "Removal failed", MessageBoxButtons.OK);
                        
                        // re-enable buttons after removing
                        profileButton.Enabled = true;
                        backButton.Enabled = true;
                    }
                    
                    // otherwise update the list
                    else
                    {
                        // The index is read before Items.Remove because removing the selected item
                        // clears the selection. For example, with three profiles, removing index 2
                        // leaves Count 2; since 2 < 2 is false, index 1 is selected. Removing
                        // index 0 selects the new index 0, which is the next profile.
                        profiles.Remove((Profile)profileList.SelectedItem);
                        int selectedIndex = profileList.SelectedIndex;
                        profileList.Items.Remove(profileList.SelectedItem);

                        if (profiles.Count > 0) // select next profile, or if this was the last one, select the previous profile
                        {
                            profileList.SelectedIndex = (selectedIndex < profiles.Count) ? selectedIndex : selectedIndex - 1;
                            profileButton.Enabled = true;
                        }
                        else  // if we have no profiles left, add 'not found' message and disable the 'remove profile' button
                        {
                            // After the last real entry is removed, the list falls back to the
                            // same placeholder state the constructor uses when no profiles are
                            // found.
                            profileList.ForeColor = Color.Red;
                            profileList.Items.Add("[no profiles found]");
                            profileList.SelectionMode = SelectionMode.None;
                            profileButton.Enabled = false;
                        }

                        // re-enable back button after removing
                        backButton.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The loop shows the name dialog again whenever creation fails, so the user can try
        /// another name. Cancel exits through the inner break, and the final break ends the loop
        /// after a single create-and-run attempt. dialog.Profile is the entered name, used as text.
        /// </summary>
        private void createButton_Click(object sender, EventArgs e)
        {
            // open name dialog
            while (true)
            {
                using (var dialog = new ProfileNameForm())
                {
                    // cancel button clicked in name dialog, cancel creating new profile
                    if (dialog.ShowDialog() != DialogResult.OK)
                        break;

                    // OK button clicked in name dialog

                    // try to create profile directory with given name
                    Profile profile;
                    // These casts rely on the constructor's rule that createButton is enabled only
                    // when all four lists hold components with index 0 selected.
                    IError output = Profile.CreateProfile(profileDir, dialog.Profile, (Profile.IInterfaceComponent)interfaceList.SelectedItem, (Profile.IOfflineComponent)offlineList.SelectedItem, (Profile.IOnlineComponent)onlineList.SelectedItem, (Profile.IStorageComponent)storageList.SelectedItem, out profile);
                    if (output.Code != 0u)
                    {
                        MessageBox.Show("Could not create profile '" + dialog.Profile + "'\n" + output.ToString(), "Create failed", MessageBoxButtons.OK);    // could not create profile dir, show error and try again
                        continue;
                    }

                    // if the profile was created successfully, run it
                    Hide();
                    // As with loading, the form is hidden while the new profile runs and comes
                    // back on the main menu afterwards.
                    output = Profile.RunProfile(profile);
                    if (output.Code != 0u)  // running profile failed
                    {
                        // A profile that fails on its first run is deleted again, so the list only
                        // gains profiles that ran successfully. The result of this removal is not
                        // checked.
                        Profile.RemoveProfile(profileDir, dialog.Profile);
                        MessageBox.Show(output.ToString(), "Running profile '" + profile.Name + "' failed", MessageBoxButtons.OK);
                    }
                    else    // updated profile list with the new profile
                    {
                        // An empty profiles list means the list box currently shows the red,
                        // unselectable placeholder. It is cleared and returned to normal single
                        // selection before the new profile is added. profileButton is enabled
                        // again for the same reason.
                        if (profiles.Count > 0)
                            profileList.Items.Add(profile);
                        else
                        {
                            profileList.Items.Clear();
                            profileList.Items.Add(profile);
                            profileList.ForeColor = Color.Black;
                            profileList.SelectionMode = SelectionMode.One;
                            profileList.SelectedIndex = 0;
                            profileButton.Enabled = true;
                        }
                        // Added only after the Count check above, because that check has to see
                        // the count from before this profile.
                        profiles.Add(profile);
                    }

                    OpenMainMenu(); // once profile is done running, return to main menu
                    Show();
                }

                break;
            }
        }

        #region Additional Methods

        /// <summary>
        /// Each of the four Open*Menu methods sets the visibility of every control explicitly, so
        /// any screen can follow any other. A control added to the form must be handled in all
        /// four.
        /// </summary>
        private void OpenMainMenu()
        {
            // resize form and set new titlebar
            ResizeForm(mainSize);
            this.Text = mainTitle;

            // show load, new, and remove profile buttons; hide everything else
            loadProfileButton.Visible = true;
            newProfileButton.Visible = true;
            removeProfileButton.Visible = true;

            profileList.Visible = false;
            profileButton.Visible = false;

            interfaceLabel.Visible = false;
            interfaceList.Visible = false;
            offlineLabel.Visible = false;
            offlineList.Visible = false;
            onlineLabel.Visible = false;
            onlineList.Visible = false;
            storageLabel.Visible = false;
            storageList.Visible = false;
            createButton.Visible = false;

            backButton.Visible = false;

            loadProfileButton.Focus();
            this.AcceptButton = loadProfileButton;

            profileMenu = ProfileMenu.MAIN;
        }

        private void OpenLoadMenu()
        {
            // resize form and set new titlebar
            ResizeForm(loadSize);
            this.Text = loadTitle;

            // hide load, new profile, and remove profile buttons
            loadProfileButton.Visible = false;
            newProfileButton.Visible = false;
            removeProfileButton.Visible = false;

            // show profile list, profile button, and back button; hide everything else
            profileList.Visible = true;
            profileButton.Visible = true;
            profileButton.Text = loadText;

            interfaceLabel.Visible = false;
            interfaceList.Visible = false;
            offlineLabel.Visible = false;
            offlineList.Visible = false;
            onlineLabel.Visible = false;
            onlineList.Visible = false;
            storageLabel.Visible = false;
            storageList.Visible = false;
            createButton.Visible = false;

            // Placed directly under profileButton: 155 + 40 = 195.
            backButton.Location = new Point(6, 195);
            backButton.Visible = true;

            profileButton.Focus();
            this.AcceptButton = profileButton;

            profileMenu = ProfileMenu.LOAD;
        }

        private void OpenNewMenu()
        {
            // resize form and set new titlebar
            ResizeForm(newSize);
            this.Text = newTitle;

            // hide load, new profile, and remove profile buttons
            loadProfileButton.Visible = false;
            newProfileButton.Visible = false;
            removeProfileButton.Visible = false;

            // show component lists, create button and back button; hide everything else
            profileList.Visible = false;
            profileButton.Visible = false;

            interfaceLabel.Visible = true;
            interfaceList.Visible = true;
            offlineLabel.Visible = true;
            offlineList.Visible = true;
            onlineLabel.Visible = true;
            onlineList.Visible = true;
            storageLabel.Visible = true;
            storageList.Visible = true;
            createButton.Visible = true;

            // Placed directly under createButton: 173 + 40 = 213.
            backButton.Location = new Point(282, 213);
            backButton.Visible = true;

            createButton.Focus();
            this.AcceptButton = createButton;

            profileMenu = ProfileMenu.NEW;
        }

        private void OpenRemoveMenu()
        {
            // resize form and set new titlebar
            ResizeForm(removeSize);
            this.Text = removeTitle;

            // hide load, new profile, and remove profile buttons
            loadProfileButton.Visible = false;
            newProfileButton.Visible = false;
            removeProfileButton.Visible = false;

            // show profile list, profile button, and back button; hide everything else
            profileList.Visible = true;
            profileButton.Visible = true;
            profileButton.Text = removeText;

            interfaceLabel.Visible = false;
            interfaceList.Visible = false;
            offlineLabel.Visible = false;
            offlineList.Visible = false;
            onlineLabel.Visible = false;
            onlineList.Visible = false;
            storageLabel.Visible = false;
            storageList.Visible = false;
            createButton.Visible = false;

            backButton.Location = new Point(6, 195);
            backButton.Visible = true;

            profileButton.Focus();
            this.AcceptButton = profileButton;

            profileMenu = ProfileMenu.REMOVE;
        }

        /// <summary>
        /// Resizes the form and adjusts the position such that the 'center' of the form always stays in the same position
        /// </summary>
        private void ResizeForm(Size newClientSize)
        {
            // store old size 
            Size oldSize = this.ClientSize;
            // The new ClientSize is applied first, so the Width and Height used below already
            // describe the resized window including its borders.
            this.ClientSize = newClientSize;

            // get screen dimensions
            Rectangle bounds = Screen.GetWorkingArea(this);

            // get old and new horizontal position for left side, make sure it stays within screen bounds
            int x = this.Location.X - (this.ClientSize.Width - oldSize.Width) / 2;
            // Shifting the left edge by half the growth keeps the window's centre in place. For
            // example, going from width 400 to 744 moves x left by 172. The result is then clamped
            // to the working area of the screen holding the form, with the left edge checked
            // first.
            if (x < bounds.Left)
                x = bounds.Left;
            else if ((x + this.Width) > bounds.Right)
                x = bounds.Right - this.Width;

            // get old and new vertical position for top side, make sure it stays within screen bounds
            int y = this.Location.Y - (this.ClientSize.Height - oldSize.Height) / 2;
            // Same centring vertically, using integer division. Going from a height of 180 to 257
            // grows by 77, so the top moves up by 38.
            if (y < bounds.Top)
                y = bounds.Top;
            else if ((y + this.Height) > bounds.Bottom)
                y = bounds.Bottom - this.Height;

            // update the position of the form
            this.Location = new Point(x, y);
        }

        #endregion

    }
}
