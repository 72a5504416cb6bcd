/*
 * Static helpers that rotate an int array by one position into a new array, leaving the input
 * unchanged.
 */
using UnityEngine;

public class ArrayUtil
{
    public ArrayUtil ()
    {
    }

    public static int[] ShiftLeft(int[] arr)
    {
        int[] newArr = new int[arr.Length];
        for (int i = 0; i < arr.Length - 1; i++)
            newArr[i] = arr[i + 1];
        // The first element wraps to the end, so [1,2,3] becomes [2,3,1]; the array must have at
        // least one element.
        newArr[newArr.Length - 1] = arr[0];

        return newArr;
    }

    public static int[] ShiftRight(int[] arr)
    {
        int[] newArr = new int[arr.Length];
        for (int i = 1; i < arr.Length; i++)
            newArr[i] = arr[i-1];
        newArr[0] = arr[newArr.Length - 1] ;

        return newArr;
    }
}
