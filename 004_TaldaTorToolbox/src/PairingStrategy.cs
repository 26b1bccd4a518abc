using System.Collections.Concurrent;

namespace TaldaTor.Toolbox
{
	/// <summary>
	/// Pair counts for inputs of sizes m and n: Sequential gives min(m, n), Combinations gives m *
	/// n, and Polyline pairs X[i] only with Y[j] where j &gt;= i.
	/// </summary>
	public enum PairingStrategy
	{
		/// <summary>
		/// Each of the inputs must pair with the specific index in the other enumerable.
		/// 
		/// Input X: 1, 3, 5, 7
		/// Input Y: 2, 4, 6, 8
		/// Outputs: (1, 2), (3, 4), (5, 6), (7, 8)
		/// 
		/// The longer enumerable will be trimmed to the proper size.
		/// </summary>
		Sequential,

		/// <summary>
		/// Each of the inputs must pair with one or more subsequent inputs across the other enumerable.
		/// 
		/// Input X: 1, 3, 5, 7
		/// Input Y: 2, 4, 6, 8
		/// Outputs: (1, 2), (1, 4), (1, 6), (1, 8), (3, 4), (3, 6), (3, 8), (5, 6), (5, 8), (7, 8)
		/// </summary>
		Polyline,

		/// <summary>
		/// Each of the inputs must pair with all inputs in the other enumerable, effectively creating a fully-connected bipartite undirected graph.
		/// 
		/// Input X: 1, 3
		/// Input Y: 2, 4
		/// Outputs: (1, 2), (1, 4), (3, 2), (3, 4)
		/// </summary>
		Combinations
	}
}
