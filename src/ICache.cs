/*
 * Contract for storing, fetching and removing Unity objects by string key.
 */
using UnityEngine;

public interface ICache
{
    void Clear();
    void Set(string key, Object obj);
    Object Get(string key);
    void Delete(string key);
}
