// CoolServerControl.CoolProgressBar, the client class of the CoolProgressBar script control: it draws
// the bar, polls RequestUrl for the <status> XML of CoolProgressBarStatus, keeps the hidden field
// "guid|start|end|total|processed" up to date and at 100 percent runs the Complete Button's postback.
// It relies on jQuery and Datejs, which CoolControlBaseClass loads before it.
Type.registerNamespace("CoolServerControl");

CoolServerControl.CoolProgressBar = function (element) {
    CoolServerControl.CoolProgressBar.initializeBase(this, [element]);
    this._percent = 0;
};

CoolServerControl.CoolProgressBar.prototype = {
    initialize: function () {
        CoolServerControl.CoolProgressBar.callBaseMethod(this, "initialize");
        var box = this._box = $("<div/>").appendTo(this.get_element());
        var bar = $("<div class='w-progress'/>").appendTo(box);
        this._wrap = $("<div/>").addClass(this._ClassName).appendTo(bar);
        if (this._Width) this._wrap.width(this._Width);
        if (this._Height) this._wrap.height(this._Height);
        this._fill = $("<div class='w-progress-fill'/>").css("background-image", "url(" + this._BgImageUrl + ")").appendTo(this._wrap);
        this._label = $("<div class='w-progress-label'/>").text(this._DefaultEmptyText || "")
            .appendTo(this._LabelLayout === "Below" ? bar : this._wrap);
        if (this._CustomTemplateHtml) $("<div/>").html(this._CustomTemplateHtml).appendTo(box);
        if (this._HideProgressBar) box.hide();
        // Back from a postback: draw the state that was posted.
        if (this._TotalCount > 0) {
            var percent = Math.round(this._ProcessedCount / this._TotalCount * 10000) / 100;
            this._draw(percent, percent + "%");
            box.show();
        }
    },

    dispose: function () {
        window.clearTimeout(this._timer);
        CoolServerControl.CoolProgressBar.callBaseMethod(this, "dispose");
    },

    // Called by the startup script that StartProgressBar registers.
    OnProgressBarStart: function () {
        this._startedAt = new Date();
        this._box.show();
        this._poll();
    },

    _poll: function () {
        var self = this;
        $.ajax({ url: this._RequestUrl, data: { ProgressBarGuid: this._ProgressBarGuid, Percentage: this._percent }, dataType: "xml", cache: false })
            .done(function (xml) { self._onStatus($(xml).find("status")); });
    },

    _onStatus: function (status) {
        var percent = parseFloat(status.attr("percent")), self = this;
        this._draw(percent, (status.attr("text") || percent + "%") + " (" + status.attr("elapsedtime") + ")");
        this._writeHidden(status.attr("totalCount"), status.attr("processedCount"));
        if (percent < 100) {
            this._timer = window.setTimeout(function () { self._poll(); }, this._Interval);
        } else if (this._CompleteEvent) {
            new Function(this._CompleteBtnUrl)();
        } else {
            this._box.hide();
        }
    },

    _draw: function (percent, text) {
        this._percent = percent;
        this._fill.css("width", this._ProgressBarWidth ? this._ProgressBarWidth * percent / 100 + "px" : percent + "%");
        this._label.text(text);
    },

    // The end is now: at 100 percent that is the moment the job completed.
    _writeHidden: function (total, processed) {
        var set = /\/Date\((-?\d+)\)\//.exec(this._ProcessStartTime), format = this._DatetimeFormat;
        var start = set && set[1] > 0 ? new Date(+set[1]) : this._startedAt;
        $get(this._HiddenFieldId).value = [this._ProgressBarGuid, start.toString(format), new Date().toString(format), total, processed].join("|");
    }
};

// A get_/set_ pair for each property that CoolProgressBar.AddScriptDescriptors hands on.
$.each(["Width", "Height", "ProgressBarGuid", "ClassName", "DefaultEmptyText", "PercentRate", "Interval", "LabelLayout",
    "ProgressBarWidth", "RequestUrl", "BgImageUrl", "CompleteEvent", "CompleteBtnUrl", "HideProgressBar", "HiddenFieldId",
    "CustomTemplateHtml", "ProcessStartTime", "ProcessEndTime", "TotalCount", "ProcessedCount", "DatetimeFormat"], function (i, name) {
    CoolServerControl.CoolProgressBar.prototype["get_" + name] = function () { return this["_" + name]; };
    CoolServerControl.CoolProgressBar.prototype["set_" + name] = function (value) { this["_" + name] = value; };
});

CoolServerControl.CoolProgressBar.registerClass("CoolServerControl.CoolProgressBar", Sys.UI.Control);

Sys.Application.notifyScriptLoaded();
