// Stand-in for the KelpNet neural-network library, which no package registry here serves.
// It holds only the members that ChordGeneration.cs calls: a one-input, one-output recurrent
// cell (h = tanh(Wx x + Wh h + b), y = Wo h + bo) whose weights ModelIO reads from a plain
// text file. It is not KelpNet and reads no KelpNet model.
namespace KelpNet
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Numerics;

	/// <summary>A value array handed to and returned by a network.</summary>
	public class NdArray<T> where T : INumber<T>
	{
		public T[] Data;

		public NdArray(params T[] data) { Data = data; }

		public static implicit operator NdArray<T>(T value) => new NdArray<T>(value);
	}

	/// <summary>A recurrent cell with one input and one output per step.</summary>
	public class Function<T> where T : INumber<T>
	{
		private readonly double[] inputWeights;
		private readonly double[,] recurrentWeights;
		private readonly double[] bias;
		private readonly double[] outputWeights;
		private readonly double outputBias;
		private double[] state;

		public Function(double[] inputWeights, double[,] recurrentWeights, double[] bias, double[] outputWeights, double outputBias)
		{
			this.inputWeights = inputWeights;
			this.recurrentWeights = recurrentWeights;
			this.bias = bias;
			this.outputWeights = outputWeights;
			this.outputBias = outputBias;
			ResetState();
		}

		public void ResetState() => state = new double[bias.Length];

		public T Step(T input)
		{
			var x = double.CreateChecked(input);
			var next = new double[state.Length];
			for (int i = 0; i < next.Length; i++)
			{
				var sum = inputWeights[i] * x + bias[i];
				for (int j = 0; j < state.Length; j++) { sum += recurrentWeights[i, j] * state[j]; }
				next[i] = Math.Tanh(sum);
			}
			state = next;
			return T.CreateChecked(outputBias + state.Select((h, i) => h * outputWeights[i]).Sum());
		}
	}

	/// <summary>Runs its cells one after another, each step feeding the next cell.</summary>
	public class FunctionStack<T> where T : INumber<T>
	{
		private readonly Function<T>[] functions;

		public FunctionStack(params Function<T>[] functions) { this.functions = functions; }

		public void ResetState()
		{
			foreach (var function in functions) { function.ResetState(); }
		}

		public NdArray<T>[] Predict(NdArray<T>[] input)
		{
			return input.Select(array => new NdArray<T>(array.Data.Select(value => functions.Aggregate(value, (x, f) => f.Step(x))).ToArray())).ToArray();
		}
	}

	/// <summary>
	/// Reads a cell from text: the hidden size H, then Wx (H values), Wh (H rows of H), b (H),
	/// Wo (H) and bo, separated by white space. Lines starting with '#' are comments.
	/// </summary>
	public static class ModelIO<T> where T : INumber<T>
	{
		public static Function<T> Load(string path)
		{
			var values = File.ReadAllLines(path)
				.Where(line => !line.TrimStart().StartsWith("#"))
				.SelectMany(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
				.Select(word => double.Parse(word, CultureInfo.InvariantCulture))
				.ToArray();
			var size = (int)values[0];
			var position = 1;
			double[] Take(int count) { var taken = values.Skip(position).Take(count).ToArray(); position += count; return taken; }
			var inputWeights = Take(size);
			var recurrent = Take(size * size);
			var recurrentWeights = new double[size, size];
			for (int i = 0; i < recurrent.Length; i++) { recurrentWeights[i / size, i % size] = recurrent[i]; }
			var bias = Take(size);
			var outputWeights = Take(size);
			return new Function<T>(inputWeights, recurrentWeights, bias, outputWeights, Take(1)[0]);
		}
	}
}

namespace KelpNet.CPU
{
}
