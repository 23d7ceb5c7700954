/*
 * Contract for holding items of T: add, remove, replace and clear, and T is contravariant.
 */
namespace App.Presentation
{
	public interface IContainer<in T>
	{
		void Replace(T co);
		void Add(T co);
		void Remove(T co);
		void Clear();
	}
}
