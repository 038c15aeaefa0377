/*
 * Adds no members to AudioRepository; only its type differs.
 */
using System;

[System.Serializable]
public class CharacterAudioRepository : AudioRepository
{

}
