/*
 * Contract for objects exposing a settable visibility flag.
 */
namespace Obratec.LaserEdge.CustomPropertyGrid.Interfaces
{	
    public interface IVisibleObject
	{
		bool VisibleObject{get;set;}
	}
}
