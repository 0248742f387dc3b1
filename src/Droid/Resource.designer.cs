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
        ///  Resources de style.
		/// </summary>
		public partial class Style {
			
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
