/*
 * Encrypts one string twice with two different salts and stores the results in PlayerPrefs under
 * key+"_value" and key+"_compare". Initialize must fill the inputs before the job runs.
 * ThreadFunction computes both encrypted strings into fields, and OnFinished writes them out.
 */
using UnityEngine;
using System;

public class SavePlayerPrefJob : ThreadedJob {
	private string _initiaValue;
	private string _compare;
	private string _value;
	
	private string _key;
	
	private byte[] _salt;
	private byte[] _salt2;

	public void Initialize(string key, string value, byte[] salt, byte[] salt2){
		_initiaValue = value;
		_key = key;
		
		_salt = salt;
		_salt2 = salt2;
	}
	
	protected override void ThreadFunction(){
		_value = Crypto.Encrypt(_initiaValue, _salt);
		_compare = Crypto.Encrypt(_initiaValue, _salt2);
	}
	
	protected override void OnFinished(){
		try {
			PlayerPrefs.SetString(_key+"_value", _value);
			PlayerPrefs.SetString(_key+"_compare", _compare);
		} catch(Exception e){
			throw(e);
		}
	}
}
