#pragma warning disable 1591

namespace SwatMobile.Droid {
	
	
	/// <summary>
	///  Resource de l'application.
    ///  Tous les IDs de ressources (<c>abc = 0x12435</c>) se trouvent dans une classe <c>R.abc</c>.
    ///  Par exemple, si vous disposez d'une image appelée <c>XXX</c> dans vos dossiers
    ///  de ressources Android, l'identifiant numérique de cette ressource existera ici sous la forme <c>R.drawable.XXX</c>.
    ///  Vous pouvez éventuellement avoir un ResourceDesigner partiel où vous pourrez ajouter
    ///  du code personnalisé. Ce code ne sera pas écrasé si le fichier de conception n'est pas modifié.
	/// </summary>
	public partial class Resource {
		
		/// <summary>
		///  Resources d'animation.
		/// </summary>
		public partial class Animation {
			
			// aapt resource value: 0x7f010000
			public const int abc_slide_in_bottom = 2130771968;
			
			// aapt resource value: 0x7f010001
			public const int abc_slide_in_top = 2130771969;
			
			// aapt resource value: 0x7f010002
			public const int abc_slide_out_bottom = 2130771970;
			
			// aapt resource value: 0x7f010003
			public const int abc_slide_out_top = 2130771971;
			
			// aapt resource value: 0x7f010004
			public const int pull_in_left = 2130771972;
			
			// aapt resource value: 0x7f010005
			public const int pull_in_right = 2130771973;
			
			// aapt resource value: 0x7f010006
			public const int push_out_left = 2130771974;
			
			// aapt resource value: 0x7f010007
			public const int push_out_right = 2130771975;
			
			static Animation() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		/// <summary>
		///  Resources d'image.
		/// </summary>
		public partial class Drawable {
			
			// aapt resource value: 0x7f070000
			public const int nosignature = 2131165184;
			
			static Drawable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		/// <summary>
		///  Identifiants de vue.
		/// </summary>
		public partial class Id {
			
			// aapt resource value: 0x7f080000
			public const int MaterielItemLabel = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int MaterielItemQte = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int TaskItemDesc = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int action_delete = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int action_new_inter = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int action_sync = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int btArriveeNow = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int btAssocier = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int btNotes = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int btRetour = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int btSaveKm = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int btSuivant = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int btValider = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int chkNoSignature = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int chkNoSignatureLbl = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int iAdresse = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int iArriveeH = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int iArriveeM = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int iClient = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int iContactClient = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int iDate = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int iDateHeure = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int iDureeH = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int iDureeM = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int iEmail = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int iHeure = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int iJour = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int iJourStr = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int iKm = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int iNom = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int iObjet = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int iPassword = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int iPrenom = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int iRecherche = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int iSubject = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int iTel = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int iUsername = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int icoArrow = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int icoLocked = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int lbl0KM = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int lblArrivee = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int lblAssociateInfo = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int lblClient = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int lblClientContact = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int lblCommentaire = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int lblDate = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int lblDetail = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int lblDuree = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int lblMateriel = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int lblMaterielLivre = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int lblObjet = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int lblSerial = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int lblSyncState = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int lblTech = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int lblVersion = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int lstClients = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int lstContacts = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int lstEditContacts = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int lstInters = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int lstMateriel = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int lstServeur = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int lstTasks = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int ltContainer = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int pgBarPairing = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int pnlAddress = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int pnlKm = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int signClient = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int signClientImage = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int signTech = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int toolbar = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int txtCommentaire = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int txtContactNom = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int txtContactTel = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int txtInterAddress = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int txtInterClient = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int txtInterSubject = 2131230795;
			
			static Id() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		/// <summary>
		///  Resources de disposition.
		/// </summary>
		public partial class Layout {
			
			// aapt resource value: 0x7f0b0000
			public const int activity_associate = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int activity_inter_detail = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int activity_inter_fin = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int activity_inter_signer = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int activity_inter_valider = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int activity_main = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int activity_modal_list = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int activity_newinter1 = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int activity_newinter2 = 2131427336;
			
			// aapt resource value: 0x7f0b0009
			public const int inter_item_row_layout = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int r_association_task = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public const int r_materiel_item = 2131427339;
			
			static Layout() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		/// <summary>
		///  Resources de menu.
		/// </summary>
		public partial class Menu {
			
			// aapt resource value: 0x7f0c0000
			public const int inter_menu_item = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int menu_main = 2131492865;
			
			static Menu() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		/// <summary>
		///  Resources de chaîne.
		/// </summary>
		public partial class String {
			
			// aapt resource value: 0x7f0e0000
			public const int app_name = 2131623936;
			
			// aapt resource value: 0x7f0e0001
			public const int title_activity_inter_detail = 2131623937;
			
			// aapt resource value: 0x7f0e0002
			public const int title_newinter1 = 2131623938;
			
			// aapt resource value: 0x7f0e0003
			public const int title_newinter2 = 2131623939;
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		/// <summary>
		///  Resources de style.
		/// </summary>
		public partial class Style {
			
			// aapt resource value: 0x7f0f0000
			public const int AppTheme = 2131689472;
			
			// aapt resource value: 0x7f0f0001
			public const int AppTheme_NoActionBar = 2131689473;
			
			// aapt resource value: 0x7f0f0002
			public const int AppTheme_Splash = 2131689474;
			
			// aapt resource value: 0x7f0f0003
			public const int ThemeOverlay_AppCompat_Dialog_Alert = 2131689475;
			
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		/// <summary>
		///  Resources de transition.
		/// </summary>
		public partial class Transition {
			
			// aapt resource value: 0x7f100000
			public const int transitionpop_right_enteract = 2131755008;
			
			// aapt resource value: 0x7f100001
			public const int transitionpop_right_exitract = 2131755009;
			
			// aapt resource value: 0x7f100002
			public const int transitionpush_left_enteract = 2131755010;
			
			// aapt resource value: 0x7f100003
			public const int transitionpush_left_exitract = 2131755011;
			
			static Transition() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Transition() {
			}
		}
		
		/// <summary>
		///  Tableaux d'attributs stylables (valeurs assignées dans Resource.2.designer.cs).
		/// </summary>
		public partial class Styleable {
			
			public static int[] ActionBar;
			
			public static int[] ActionBarLayout;
			
			public static int[] ActionMenuItemView;
			
			public static int[] ActionMenuView;
			
			public static int[] ActionMode;
			
			public static int[] ActivityChooserView;
			
			public static int[] AlertDialog;
			
			public static int[] AnimatedStateListDrawableCompat;
			
			public static int[] AnimatedStateListDrawableItem;
			
			public static int[] AnimatedStateListDrawableTransition;
			
			public static int[] AppBarLayout;
			
			public static int[] AppBarLayoutStates;
			
			public static int[] AppBarLayout_Layout;
			
			public static int[] AppCompatImageView;
			
			public static int[] AppCompatSeekBar;
			
			public static int[] AppCompatTextHelper;
			
			public static int[] AppCompatTextView;
			
			public static int[] AppCompatTheme;
			
			public static int[] BottomAppBar;
			
			public static int[] BottomNavigationView;
			
			public static int[] BottomSheetBehavior_Layout;
			
			public static int[] ButtonBarLayout;
			
			public static int[] CardView;
			
			public static int[] Chip;
			
			public static int[] ChipGroup;
			
			public static int[] CollapsingToolbarLayout;
			
			public static int[] CollapsingToolbarLayout_Layout;
			
			public static int[] ColorStateListItem;
			
			public static int[] CompoundButton;
			
			public static int[] CoordinatorLayout;
			
			public static int[] CoordinatorLayout_Layout;
			
			public static int[] DesignTheme;
			
			public static int[] DrawerArrowToggle;
			
			public static int[] FloatingActionButton;
			
			public static int[] FloatingActionButton_Behavior_Layout;
			
			public static int[] FlowLayout;
			
			public static int[] FontFamily;
			
			public static int[] FontFamilyFont;
			
			public static int[] ForegroundLinearLayout;
			
			public static int[] GradientColor;
			
			public static int[] GradientColorItem;
			
			public static int[] LinearLayoutCompat;
			
			public static int[] LinearLayoutCompat_Layout;
			
			public static int[] ListPopupWindow;
			
			public static int[] MaterialButton;
			
			public static int[] MaterialCardView;
			
			public static int[] MaterialComponentsTheme;
			
			public static int[] MenuGroup;
			
			public static int[] MenuItem;
			
			public static int[] MenuView;
			
			public static int[] NavigationView;
			
			public static int[] PopupWindow;
			
			public static int[] PopupWindowBackgroundState;
			
			public static int[] RecycleListView;
			
			public static int[] RecyclerView;
			
			public static int[] ScrimInsetsFrameLayout;
			
			public static int[] ScrollingViewBehavior_Layout;
			
			public static int[] SearchView;
			
			public static int[] SignaturePadView;
			
			public static int[] Snackbar;
			
			public static int[] SnackbarLayout;
			
			public static int[] Spinner;
			
			public static int[] StateListDrawable;
			
			public static int[] StateListDrawableItem;
			
			public static int[] SwitchCompat;
			
			public static int[] TabItem;
			
			public static int[] TabLayout;
			
			public static int[] TextAppearance;
			
			public static int[] TextInputLayout;
			
			public static int[] ThemeEnforcement;
			
			public static int[] Toolbar;
			
			public static int[] View;
			
			public static int[] ViewBackgroundHelper;
			
			public static int[] ViewStubCompat;
		}
	}
}
#pragma warning restore 1591
