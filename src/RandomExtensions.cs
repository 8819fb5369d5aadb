/*
 * Fisher–Yates shuffle in place: walking down from the end, each slot swaps with a random index at
 * or below it.
 */
using System;

internal static class RandomExtensions {
	public static void Shuffle<T>(this Random rng, ref T[] array){
		int n = array.Length;
		while(n > 1){
			int k = rng.Next(n--);
			T temp = array[n];
			array[n] = array[k];
			array[k] = temp;
		}
	}
}
