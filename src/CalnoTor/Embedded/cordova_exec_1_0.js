/*
 * cordova_exec_1_0.js: the app's exec bridge (version 1.0) for its web pages.
 *
 * cordovaExec(service, action, args, success, fail) runs a native plugin action through
 * cordova.exec once Cordova is ready, and returns a Promise of the plugin's first answer
 * (success and fail, when given, get every answer, also those a plugin sends later on a kept
 * callback). The file may load before or after cordova.js: it only looks for Cordova when
 * called.
 */
(function (window, document) {
    'use strict';

    if (window.cordovaExec) {
        return;
    }

    window.cordovaExec = function (service, action, args, success, fail) {
        return new Promise(function (resolve, reject) {
            document.addEventListener('deviceready', function () {
                window.cordova.exec(function (result) {
                    if (success) { success(result); }
                    resolve(result);
                }, function (error) {
                    if (fail) { fail(error); }
                    reject(error);
                }, service, action, args || []);
            }, false);
        });
    };
})(window, document);
