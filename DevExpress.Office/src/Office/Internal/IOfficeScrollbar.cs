/*
 * Declares an interface with no members, so implementing it requires nothing.
 */
namespace DevExpress.Office.Internal {
	public interface IOfficeScrollbar {
	}
}
